using System;
using System.Windows;
using IXVEVO.TouchSmart.Library.SCHelpers;
using Xunit;

namespace IXVEVO.Tests
{
    /// <summary>
    /// The shell's touch messages as the SmartCenter reads them.
    /// </summary>
    public class TouchTests
    {
        private static IntPtr Pack(int x, int y)
        {
            return new IntPtr((y << 16) | (x & 0xFFFF));
        }

        [Fact]
        public void ATouchMessageCarriesBothContactsAsSignedPoints()
        {
            TouchEventArgs e = new TouchEventArgs(TouchState.Move, Pack(-5, 300), Pack(120, -40));

            Assert.Equal(TouchState.Move, e.Touch.State);
            Assert.Equal(new Point(120, -40), e.Touch.FirstPoint);
            Assert.Equal(new Point(-5, 300), e.Touch.SecondPoint);
        }

        [Fact]
        public void ARepeatedTouchEqualsTheLastOneAndAnyChangeDoesNot()
        {
            // The SmartCenter drops a touch equal to the last one it passed on.
            TouchClass last = new TouchEventArgs(TouchState.Down, Pack(1, 2), Pack(3, 4)).Touch;

            Assert.Equal(last, new TouchEventArgs(TouchState.Down, Pack(1, 2), Pack(3, 4)).Touch);
            Assert.NotEqual(last, new TouchEventArgs(TouchState.Up, Pack(1, 2), Pack(3, 4)).Touch);
            Assert.NotEqual(last, new TouchEventArgs(TouchState.Down, Pack(1, 2), Pack(3, 5)).Touch);
            Assert.NotEqual(last, new TouchClass());
        }
    }
}

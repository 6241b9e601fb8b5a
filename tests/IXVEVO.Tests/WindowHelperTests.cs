using System.Runtime.InteropServices;
using hp.Win32;
using Xunit;

namespace IXVEVO.Tests
{
    public class WindowHelperTests
    {
        [Fact]
        public void TheWindowPlacementHasTheNativeLayout()
        {
            // WINDOWPLACEMENT: three ints, two POINTs and a RECT, all of 32-bit ints.
            Assert.Equal(44, Marshal.SizeOf(typeof(WindowHelper.WindowPlacement)));
            Assert.Equal(16, Marshal.SizeOf(typeof(WindowHelper.NativeRect)));
        }
    }
}

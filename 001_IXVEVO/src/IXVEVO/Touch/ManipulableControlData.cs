/*
 * Holds the five transform values saved and restored by ManipulableControl, with equality that
 * compares all five fields exactly.
 */
using System;
using System.Windows;

namespace IXVEVO.Touch
{
    public struct ManipulableControlData
    {
        public double Scale;
        public double Angle;
        public double X;
        public double Y;
        public int Z;

        public override bool Equals(object obj)
        {
            if (!(obj is ManipulableControlData))
            {
                return false;
            }
            ManipulableControlData other = (ManipulableControlData)obj;
            // Uses == on the doubles, so a value with any NaN field is never equal to anything,
            // itself included.
            return this.Scale == other.Scale && this.Angle == other.Angle && this.X == other.X && this.Y == other.Y && this.Z == other.Z;
        }

        public override int GetHashCode()
        {
            // Equal field values always produce equal hash codes, which keeps this consistent with
            // Equals.
            return this.Scale.GetHashCode() & this.Angle.GetHashCode() & this.X.GetHashCode() & this.Y.GetHashCode() & this.Z.GetHashCode();
        }

        public static bool operator ==(ManipulableControlData a, ManipulableControlData b)
        {
            // Return true if the fields match:
            return a.Equals(b);
        }

        public static bool operator !=(ManipulableControlData a, ManipulableControlData b)
        {
            return !a.Equals(b);
        }
    }
}

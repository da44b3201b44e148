// Replacement of DxMath, the math library of the host program: only the members that the plug-in
// calls, with the math handed on to System.Numerics wherever it has the operation.
using System;
using N = System.Numerics;

namespace DxMath
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float this[int index]
        {
            get { return index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new ArgumentOutOfRangeException("index"); }
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return N.Vector3.Cross(left, right);
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return N.Vector3.Dot(left, right);
        }

        /// <summary>Rotates the vector by the quaternion.</summary>
        public static Vector4 Transform(Vector3 vector, Quaternion rotation)
        {
            return N.Vector4.Transform((N.Vector3)vector, (N.Quaternion)rotation);
        }

        public static implicit operator N.Vector3(Vector3 v) { return new N.Vector3(v.X, v.Y, v.Z); }
        public static implicit operator Vector3(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    /// <summary>
    /// This stub's Vector4 keeps only X, Y and Z, so Transform drops the W component that
    /// System.Numerics computes. DxMath's Vector4 has a W field as well.
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;

        public static implicit operator Vector4(N.Vector4 v) { return new Vector4() { X = v.X, Y = v.Y, Z = v.Z }; }
    }

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Quaternion Identity = N.Quaternion.Identity;

        /// <summary>Unit rotation axis; Vector3.Zero for no rotation.</summary>
        public Vector3 Axis
        {
            get
            {
                N.Vector3 v = new N.Vector3(X, Y, Z);
                float length = v.Length();
                return length > 0 ? (Vector3)(v / length) : Vector3.Zero;
            }
        }

        /// <summary>Rotation angle in radians, 0..2π.</summary>
        public float Angle
        {
            get { return 2 * (float)Math.Acos(Math.Max(-1f, Math.Min(1f, W))); }
        }

        /// <summary>Rotation by angle (radians) about axis, which need not be of unit length.</summary>
        public static Quaternion RotationAxis(Vector3 axis, float angle)
        {
            N.Vector3 a = axis;
            return N.Quaternion.CreateFromAxisAngle(a.Length() > 0 ? N.Vector3.Normalize(a) : a, angle);
        }

        /// <summary>Rotation left followed by rotation right.</summary>
        public static Quaternion Multiply(Quaternion left, Quaternion right)
        {
            return N.Quaternion.Concatenate(left, right);
        }

        public static Quaternion Invert(Quaternion q) { return N.Quaternion.Inverse(q); }

        public static Quaternion Normalize(Quaternion q) { return N.Quaternion.Normalize(q); }

        public static Quaternion Conjugate(Quaternion q) { return N.Quaternion.Conjugate(q); }

        public static Quaternion Slerp(Quaternion from, Quaternion to, float amount)
        {
            return N.Quaternion.Slerp(from, to, amount);
        }

        public static implicit operator N.Quaternion(Quaternion q) { return new N.Quaternion(q.X, q.Y, q.Z, q.W); }
        public static implicit operator Quaternion(N.Quaternion q) { return new Quaternion() { X = q.X, Y = q.Y, Z = q.Z, W = q.W }; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;
    }
}

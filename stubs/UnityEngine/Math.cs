// Stand-in for Unity's vector, quaternion and matrix types; the maths is System.Numerics'.
using System.Globalization;
using SN = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(SN.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal SN.Vector3 N => new SN.Vector3(x, y, z);

        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.N * b.N);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.N + b.N);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.N - b.N);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.N);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.N * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        internal Quaternion(SN.Quaternion q)
        {
            x = q.X;
            y = q.Y;
            z = q.Z;
            w = q.W;
        }

        internal SN.Quaternion N => new SN.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(SN.Quaternion.Identity);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(SN.Vector3.Transform(v.N, q.N));
        public static Quaternion Inverse(Quaternion q) => new Quaternion(SN.Quaternion.Inverse(q.N));

        // Z axis along forward, Y axis as near upwards as forward allows.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward vector normalises to NaN here, so the rotation comes out NaN; Unity
            // instead returns the identity and logs that the viewing vector is zero.
            var f = SN.Vector3.Normalize(forward.N);
            var r = SN.Vector3.Normalize(SN.Vector3.Cross(upwards.N, f));
            var u = SN.Vector3.Cross(f, r);
            return new Quaternion(SN.Quaternion.CreateFromRotationMatrix(
                new SN.Matrix4x4(r.X, r.Y, r.Z, 0f, u.X, u.Y, u.Z, 0f, f.X, f.Y, f.Z, 0f, 0f, 0f, 0f, 1f)));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            var a = SN.Vector3.Normalize(fromDirection.N);
            var b = SN.Vector3.Normalize(toDirection.N);
            float d = SN.Vector3.Dot(a, b);
            if (d < -0.99999f)
            {
                // Opposite directions: half a turn about any axis square to them.
                var axis = SN.Vector3.Cross(a, SN.Vector3.UnitX);
                if (axis.LengthSquared() < 1e-6f)
                    axis = SN.Vector3.Cross(a, SN.Vector3.UnitY);
                return new Quaternion(SN.Quaternion.CreateFromAxisAngle(SN.Vector3.Normalize(axis), System.MathF.PI));
            }
            var c = SN.Vector3.Cross(a, b);
            return new Quaternion(SN.Quaternion.Normalize(new SN.Quaternion(c, 1f + d)));
        }
    }

    // Unity's matrices act on column vectors; System.Numerics' on row vectors, so m holds the transpose.
    public struct Matrix4x4
    {
        SN.Matrix4x4 m;

        Matrix4x4(SN.Matrix4x4 m) => this.m = m;

        public static Matrix4x4 identity => new Matrix4x4(SN.Matrix4x4.Identity);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new Matrix4x4(SN.Matrix4x4.CreateScale(s.N) * SN.Matrix4x4.CreateFromQuaternion(q.N) * SN.Matrix4x4.CreateTranslation(pos.N));

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);

        public Matrix4x4 inverse
        {
            get
            {
                SN.Matrix4x4.Invert(m, out var i);
                return new Matrix4x4(i);
            }
        }

        public Vector4 GetColumn(int index) => new Vector4(m[index, 0], m[index, 1], m[index, 2], m[index, 3]);
        public Vector3 MultiplyPoint(Vector3 point) => new Vector3(SN.Vector3.Transform(point.N, m));
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }
}

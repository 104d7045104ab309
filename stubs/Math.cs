// Stand-in for the host application: vectors and rigid 4x4 transforms.
using System;
using System.Globalization;

namespace ABB.Robotics.Math
{
    public struct Vector2
    {
        public double u;
        public double v;

        public Vector2(double u, double v) { this.u = u; this.v = v; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", u, v);
    }

    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double Length => System.Math.Sqrt(x * x + y * y + z * z);

        // True when every component differs by at most the tolerance.
        public bool AlmostEquals(Vector3 other, double tolerance) =>
            System.Math.Abs(x - other.x) <= tolerance &&
            System.Math.Abs(y - other.y) <= tolerance &&
            System.Math.Abs(z - other.z) <= tolerance;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.x * s, a.y * s, a.z * s);
        public static Vector3 operator *(double s, Vector3 a) => a * s;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }

    // A rigid transform: rotation r (row-major 3x3) and translation t.
    public struct Matrix4
    {
        private double r00, r01, r02, r10, r11, r12, r20, r21, r22;
        private double tx, ty, tz;

        public Matrix4(Vector3 translation) : this(translation, new Vector3(0, 0, 0)) { }

        // eulerZYX holds the rotations about x, y and z in radians; R = Rz(z) * Ry(y) * Rx(x).
        public Matrix4(Vector3 translation, Vector3 eulerZYX)
        {
            double cx = System.Math.Cos(eulerZYX.x), sx = System.Math.Sin(eulerZYX.x);
            double cy = System.Math.Cos(eulerZYX.y), sy = System.Math.Sin(eulerZYX.y);
            double cz = System.Math.Cos(eulerZYX.z), sz = System.Math.Sin(eulerZYX.z);
            r00 = cy * cz; r01 = cz * sy * sx - sz * cx; r02 = cz * sy * cx + sz * sx;
            r10 = cy * sz; r11 = sz * sy * sx + cz * cx; r12 = sz * sy * cx - cz * sx;
            r20 = -sy; r21 = cy * sx; r22 = cy * cx;
            tx = translation.x; ty = translation.y; tz = translation.z;
        }

        public static Matrix4 Identity => new Matrix4(new Vector3(0, 0, 0));

        public Vector3 Translation
        {
            get => new Vector3(tx, ty, tz);
            set { tx = value.x; ty = value.y; tz = value.z; }
        }

        public Vector3 EulerZYX
        {
            get
            {
                double y = System.Math.Asin(System.Math.Max(-1.0, System.Math.Min(1.0, -r20)));
                if (System.Math.Abs(System.Math.Cos(y)) > 1e-9)
                    return new Vector3(System.Math.Atan2(r21, r22), y, System.Math.Atan2(r10, r00));
                // Gimbal lock: put the whole rotation about z.
                return new Vector3(0, y, System.Math.Atan2(-r01, r11));
            }
        }

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            r00 * v.x + r01 * v.y + r02 * v.z,
            r10 * v.x + r11 * v.y + r12 * v.z,
            r20 * v.x + r21 * v.y + r22 * v.z);

        public Vector3 MultiplyPoint(Vector3 p) => MultiplyVector(p) + Translation;

        public Matrix4 InverseRigid()
        {
            var m = new Matrix4
            {
                r00 = r00, r01 = r10, r02 = r20,
                r10 = r01, r11 = r11, r12 = r21,
                r20 = r02, r21 = r12, r22 = r22,
            };
            var t = -m.MultiplyVector(Translation);
            m.tx = t.x; m.ty = t.y; m.tz = t.z;
            return m;
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var m = new Matrix4
            {
                r00 = a.r00 * b.r00 + a.r01 * b.r10 + a.r02 * b.r20,
                r01 = a.r00 * b.r01 + a.r01 * b.r11 + a.r02 * b.r21,
                r02 = a.r00 * b.r02 + a.r01 * b.r12 + a.r02 * b.r22,
                r10 = a.r10 * b.r00 + a.r11 * b.r10 + a.r12 * b.r20,
                r11 = a.r10 * b.r01 + a.r11 * b.r11 + a.r12 * b.r21,
                r12 = a.r10 * b.r02 + a.r11 * b.r12 + a.r12 * b.r22,
                r20 = a.r20 * b.r00 + a.r21 * b.r10 + a.r22 * b.r20,
                r21 = a.r20 * b.r01 + a.r21 * b.r11 + a.r22 * b.r21,
                r22 = a.r20 * b.r02 + a.r21 * b.r12 + a.r22 * b.r22,
            };
            m.Translation = a.MultiplyPoint(b.Translation);
            return m;
        }

        public override string ToString() => $"T{Translation} R{EulerZYX}";
    }

    // Named by an alias in the module; nothing uses its members.
    public class Transformation
    {
    }
}

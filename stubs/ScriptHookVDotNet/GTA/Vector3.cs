// Stand-in for the game's script host API: GTA.Math.Vector3, a point or direction in the world (metres).
using System;
using System.Globalization;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        public float DistanceTo(Vector3 other) => (this - other).Length();
        public float DistanceToSquared(Vector3 other) { Vector3 d = this - other; return d.X * d.X + d.Y * d.Y + d.Z * d.Z; }
        public float DistanceTo2D(Vector3 other) { float dx = X - other.X, dy = Y - other.Y; return (float)System.Math.Sqrt(dx * dx + dy * dy); }

        /// <summary>A random point at the given distance around this one, on the same height.</summary>
        public Vector3 Around(float distance)
        {
            double angle = World.Random.NextDouble() * 2 * System.Math.PI;
            return this + new Vector3((float)System.Math.Cos(angle) * distance, (float)System.Math.Sin(angle) * distance, 0f);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3 a) => a * s;
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);

        /// <summary>
        /// The string reads "(x, y, z)" with at most two decimals, in the invariant culture. The
        /// library's Vector3 writes "X:… Y:… Z:…" in the current culture.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
    }
}

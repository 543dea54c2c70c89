// Box2D.XNA replacement (no registry serves the library): shapes. Written for this project from its
// callers; units are Box2D's (meters, kilograms, radians).
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>A rigid transform: position and rotation.</summary>
    internal struct Xf
    {
        public Vector2 P;
        public float C, S;

        public Xf(Vector2 position, float angle)
        {
            P = position;
            C = (float)Math.Cos(angle);
            S = (float)Math.Sin(angle);
        }

        public Vector2 Rotate(Vector2 v) { return new Vector2(C * v.X - S * v.Y, S * v.X + C * v.Y); }
        public Vector2 Apply(Vector2 v) { return P + Rotate(v); }
        public Vector2 InvRotate(Vector2 v) { return new Vector2(C * v.X + S * v.Y, -S * v.X + C * v.Y); }
        public Vector2 InvApply(Vector2 v) { return InvRotate(v - P); }
    }

    internal static class MathUtil
    {
        public static float Cross(Vector2 a, Vector2 b) { return a.X * b.Y - a.Y * b.X; }
        /// <summary>Angular velocity w crossed with r.</summary>
        public static Vector2 Cross(float w, Vector2 r) { return new Vector2(-w * r.Y, w * r.X); }
        public static Vector2 Normalized(Vector2 v)
        {
            float l = v.Length();
            return l > 1e-9f ? v / l : Vector2.Zero;
        }
    }

    public abstract class Shape
    {
        public float _radius;

        internal abstract Shape Clone();

        /// <summary>Mass, centre of mass and rotational inertia about the body origin.</summary>
        internal abstract void ComputeMass(float density, out float mass, out Vector2 center, out float inertia);

        internal abstract void ComputeAABB(Xf xf, out Vector2 lower, out Vector2 upper);
    }

    public class CircleShape : Shape
    {
        /// <summary>Centre in body coordinates.</summary>
        public Vector2 _p;

        internal override Shape Clone() { return (CircleShape)MemberwiseClone(); }

        internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            mass = density * MathHelper.Pi * _radius * _radius;
            center = _p;
            inertia = mass * (0.5f * _radius * _radius + _p.LengthSquared());
        }

        internal override void ComputeAABB(Xf xf, out Vector2 lower, out Vector2 upper)
        {
            Vector2 c = xf.Apply(_p);
            lower = c - new Vector2(_radius);
            upper = c + new Vector2(_radius);
        }
    }

    /// <summary>A convex polygon; an edge is a polygon of two vertices with a normal on each side.</summary>
    public class PolygonShape : Shape
    {
        internal Vector2[] _vertices = new Vector2[0];
        internal Vector2[] _normals = new Vector2[0];

        internal int Count { get { return _vertices.Length; } }

        public void Set(Vector2[] vertices, int count)
        {
            var v = new Vector2[count];
            Array.Copy(vertices, v, count);
            // Counter-clockwise order (positive area) keeps every normal pointing out.
            float area = 0;
            for (int i = 0; i < count; i++)
                area += MathUtil.Cross(v[i], v[(i + 1) % count]);
            // Clockwise input is reversed here, whereas Box2D's Set keeps the order it is given
            // and expects it to be counter-clockwise already.
            if (area < 0)
                Array.Reverse(v);
            SetVertices(v);
        }

        public void SetAsBox(float hx, float hy)
        {
            SetVertices(new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) });
        }

        public void SetAsBox(float hx, float hy, Vector2 center, float angle)
        {
            var xf = new Xf(center, angle);
            SetVertices(new[] { xf.Apply(new Vector2(-hx, -hy)), xf.Apply(new Vector2(hx, -hy)),
                                xf.Apply(new Vector2(hx, hy)), xf.Apply(new Vector2(-hx, hy)) });
        }

        public void SetAsEdge(Vector2 v1, Vector2 v2)
        {
            SetVertices(new[] { v1, v2 });
        }

        void SetVertices(Vector2[] v)
        {
            _vertices = v;
            _normals = new Vector2[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                Vector2 e = v[(i + 1) % v.Length] - v[i];
                _normals[i] = MathUtil.Normalized(new Vector2(e.Y, -e.X));
            }
        }

        internal override Shape Clone()
        {
            var copy = (PolygonShape)MemberwiseClone();
            copy._vertices = (Vector2[])_vertices.Clone();
            copy._normals = (Vector2[])_normals.Clone();
            return copy;
        }

        internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            // Fan of triangles from the body origin.
            float area = 0, second = 0;
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 e1 = _vertices[i], e2 = _vertices[(i + 1) % Count];
                float d = MathUtil.Cross(e1, e2);
                area += 0.5f * d;
                c += 0.5f * d * (e1 + e2) / 3f;
                second += d / 12f * (e1.X * e1.X + e1.X * e2.X + e2.X * e2.X + e1.Y * e1.Y + e1.Y * e2.Y + e2.Y * e2.Y);
            }
            mass = density * area;
            center = area > 1e-12f ? c / area : Vector2.Zero;
            inertia = density * second;
        }

        internal override void ComputeAABB(Xf xf, out Vector2 lower, out Vector2 upper)
        {
            // The bounds are the bare vertex extremes, whereas Box2D's polygon widens its box by
            // _radius on every side, which this stub leaves out.
            lower = new Vector2(float.MaxValue);
            upper = new Vector2(float.MinValue);
            foreach (Vector2 v in _vertices)
            {
                Vector2 w = xf.Apply(v);
                lower = Vector2.Min(lower, w);
                upper = Vector2.Max(upper, w);
            }
        }
    }
}

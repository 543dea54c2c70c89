// Box2D.XNA replacement (no registry serves the library): contacts and narrow-phase collision.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    internal struct ManifoldPoint
    {
        public Vector2 Point;       // on B's surface, world coordinates
        public float Separation;    // negative when the shapes overlap
        public int Id;              // identifies the feature pair across steps
        public float NormalImpulse, TangentImpulse;
        public Vector2 RA, RB;
        public float NormalMass, TangentMass, VelocityBias;
    }

    /// <summary>A pair of fixtures whose bounds overlap; touching while their shapes touch.</summary>
    public class Contact
    {
        internal readonly Fixture _a, _b;
        internal Contact _next;
        internal Vector2 _normal;   // from A to B
        internal ManifoldPoint[] _points = new ManifoldPoint[0];
        internal readonly float _friction, _restitution;

        internal Contact(Fixture a, Fixture b)
        {
            _a = a;
            _b = b;
            _friction = (float)Math.Sqrt(a._friction * b._friction);
            _restitution = Math.Max(a._restitution, b._restitution);
        }

        public Fixture GetFixtureA() { return _a; }
        public Fixture GetFixtureB() { return _b; }
        public Contact GetNext() { return _next; }
        public bool IsTouching() { return _points.Length > 0; }

        internal bool IsSensor { get { return _a._isSensor || _b._isSensor; } }

        /// <summary>Recomputes the manifold, keeping the impulses of points that persist.</summary>
        internal void Update()
        {
            ManifoldPoint[] old = _points;
            _points = Collide(_a._shape, _a._body.GetXf(), _b._shape, _b._body.GetXf(), out _normal);
            for (int i = 0; i < _points.Length; i++)
            {
                foreach (ManifoldPoint o in old)
                {
                    if (o.Id == _points[i].Id)
                    {
                        _points[i].NormalImpulse = o.NormalImpulse;
                        _points[i].TangentImpulse = o.TangentImpulse;
                    }
                }
            }
        }

        internal static ManifoldPoint[] Collide(Shape a, Xf xfA, Shape b, Xf xfB, out Vector2 normal)
        {
            normal = Vector2.Zero;
            var pa = a as PolygonShape;
            var pb = b as PolygonShape;
            if (pa != null && pb != null)
                return CollidePolygons(pa, xfA, pb, xfB, out normal);
            if (pa != null)
                return CollidePolygonCircle(pa, xfA, (CircleShape)b, xfB, out normal);
            if (pb != null)
            {
                ManifoldPoint[] points = CollidePolygonCircle(pb, xfB, (CircleShape)a, xfA, out normal);
                // Turn the points from A's circle surface onto B's polygon surface.
                for (int i = 0; i < points.Length; i++)
                    points[i].Point -= normal * points[i].Separation;
                normal = -normal;
                return points;
            }
            return CollideCircles((CircleShape)a, xfA, (CircleShape)b, xfB, out normal);
        }

        static ManifoldPoint[] One(Vector2 point, float separation, int id)
        {
            return new[] { new ManifoldPoint { Point = point, Separation = separation, Id = id } };
        }

        static ManifoldPoint[] CollideCircles(CircleShape a, Xf xfA, CircleShape b, Xf xfB, out Vector2 normal)
        {
            Vector2 ca = xfA.Apply(a._p), cb = xfB.Apply(b._p);
            Vector2 d = cb - ca;
            float dist = d.Length();
            normal = dist > 1e-9f ? d / dist : Vector2.UnitY;
            if (dist > a._radius + b._radius)
                return new ManifoldPoint[0];
            return One(cb - normal * b._radius, dist - a._radius - b._radius, 0);
        }

        /// <summary>Polygon A against circle B; the normal points from A to B.</summary>
        static ManifoldPoint[] CollidePolygonCircle(PolygonShape a, Xf xfA, CircleShape b, Xf xfB, out Vector2 normal)
        {
            normal = Vector2.Zero;
            Vector2 cWorld = xfB.Apply(b._p);
            Vector2 c = xfA.InvApply(cWorld);
            float r = b._radius;
            int n = a.Count;
            int edge = 0;
            float sep = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                float s = Vector2.Dot(a._normals[i], c - a._vertices[i]);
                if (s > r) return new ManifoldPoint[0];
                if (s > sep) { sep = s; edge = i; }
            }
            Vector2 v1 = a._vertices[edge], v2 = a._vertices[(edge + 1) % n];
            Vector2 local;
            int id = edge;
            if (Vector2.Dot(c - v1, v2 - v1) <= 0 && sep > 1e-6f)
            {
                if (Vector2.DistanceSquared(c, v1) > r * r) return new ManifoldPoint[0];
                local = MathUtil.Normalized(c - v1);
                sep = Vector2.Distance(c, v1);
                id = 100 + edge;
            }
            else if (Vector2.Dot(c - v2, v1 - v2) <= 0 && sep > 1e-6f)
            {
                if (Vector2.DistanceSquared(c, v2) > r * r) return new ManifoldPoint[0];
                local = MathUtil.Normalized(c - v2);
                sep = Vector2.Distance(c, v2);
                id = 100 + (edge + 1) % n;
            }
            else
            {
                local = a._normals[edge];
            }
            normal = xfA.Rotate(local);
            return One(cWorld - normal * r, sep - r, id);
        }

        /// <summary>The largest separation of B from one of A's faces, and that face.</summary>
        static float MaxSeparation(Vector2[] va, Vector2[] na, Vector2[] vb, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < va.Length; i++)
            {
                float s = float.MaxValue;
                foreach (Vector2 v in vb)
                    s = Math.Min(s, Vector2.Dot(na[i], v - va[i]));
                if (s > best) { best = s; edge = i; }
            }
            return best;
        }

        static Vector2[] World(PolygonShape p, Xf xf, bool normals)
        {
            var w = new Vector2[p.Count];
            for (int i = 0; i < w.Length; i++)
                w[i] = normals ? xf.Rotate(p._normals[i]) : xf.Apply(p._vertices[i]);
            return w;
        }

        /// <summary>
        /// Box2D gives each polygon a small skin radius and reports contact points once two shapes
        /// come within the sum of those radii. Here points are made only where the polygons overlap
        /// or meet, because any positive separation returns none.
        /// </summary>
        static ManifoldPoint[] CollidePolygons(PolygonShape a, Xf xfA, PolygonShape b, Xf xfB, out Vector2 normal)
        {
            normal = Vector2.Zero;
            Vector2[] va = World(a, xfA, false), na = World(a, xfA, true);
            Vector2[] vb = World(b, xfB, false), nb = World(b, xfB, true);
            float sepA = MaxSeparation(va, na, vb, out int edgeA);
            if (sepA > 0) return new ManifoldPoint[0];
            float sepB = MaxSeparation(vb, nb, va, out int edgeB);
            if (sepB > 0) return new ManifoldPoint[0];

            bool flip = sepB > 0.98f * sepA + 0.001f;
            Vector2[] refV = flip ? vb : va, refN = flip ? nb : na, incV = flip ? va : vb, incN = flip ? na : nb;
            int edge = flip ? edgeB : edgeA;
            Vector2 n = refN[edge];
            Vector2 v1 = refV[edge], v2 = refV[(edge + 1) % refV.Length];

            // The incident face is the one most opposed to the reference normal.
            int inc = 0;
            float min = float.MaxValue;
            for (int i = 0; i < incN.Length; i++)
            {
                float d = Vector2.Dot(n, incN[i]);
                if (d < min) { min = d; inc = i; }
            }
            var pts = new List<Vector2> { incV[inc], incV[(inc + 1) % incV.Length] };
            var ids = new List<int> { inc, (inc + 1) % incV.Length };

            Vector2 t = MathUtil.Normalized(v2 - v1);
            Clip(pts, ids, -t, -Vector2.Dot(t, v1), 10);
            Clip(pts, ids, t, Vector2.Dot(t, v2), 20);

            var result = new List<ManifoldPoint>();
            for (int i = 0; i < pts.Count; i++)
            {
                float s = Vector2.Dot(n, pts[i] - v1);
                if (s > 0) continue;
                // The point lies on B's surface: the incident point, or its projection on the reference face.
                Vector2 onB = flip ? pts[i] - n * s : pts[i];
                result.Add(new ManifoldPoint { Point = onB, Separation = s, Id = (flip ? 1 << 20 : 0) | (edge << 10) | ids[i] });
            }
            normal = flip ? -n : n;
            return result.ToArray();
        }

        /// <summary>Keeps the part of the segment where dot(plane, p) &lt;= offset.</summary>
        static void Clip(List<Vector2> pts, List<int> ids, Vector2 plane, float offset, int clipId)
        {
            if (pts.Count < 2) return;
            float d0 = Vector2.Dot(plane, pts[0]) - offset, d1 = Vector2.Dot(plane, pts[1]) - offset;
            var outP = new List<Vector2>();
            var outId = new List<int>();
            if (d0 <= 0) { outP.Add(pts[0]); outId.Add(ids[0]); }
            if (d1 <= 0) { outP.Add(pts[1]); outId.Add(ids[1]); }
            if (d0 * d1 < 0)
            {
                outP.Add(pts[0] + d0 / (d0 - d1) * (pts[1] - pts[0]));
                outId.Add(clipId + (d0 > 0 ? 0 : 1));
            }
            pts.Clear(); pts.AddRange(outP);
            ids.Clear(); ids.AddRange(outId);
        }
    }
}

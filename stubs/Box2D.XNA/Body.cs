// Box2D.XNA replacement (no registry serves the library): bodies and fixtures.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public enum BodyType { Static, Kinematic, Dynamic }

    /// <summary>
    /// Box2D's body definition also holds starting velocities, linear and angular damping, fixed
    /// rotation, the bullet flag and user data. This stub's has none of them, so a body here starts
    /// at rest with no damping.
    /// </summary>
    public class BodyDef
    {
        public BodyType type = BodyType.Static;
        public Vector2 position;
        public float angle;
        public bool allowSleep = true;
    }

    /// <summary>
    /// This stub's filter holds only the group index. Box2D's filter also has category and mask
    /// bits, which decide whether two fixtures may collide when the group gives no answer.
    /// </summary>
    public struct Filter
    {
        /// <summary>Fixtures with the same non-zero group always collide (positive) or never (negative).</summary>
        public short groupIndex;
    }

    public class FixtureDef
    {
        public Shape shape;
        public float density;
        public float friction = 0.2f;
        public float restitution;
        public bool isSensor;
        public Filter filter;
    }

    public class Fixture
    {
        internal readonly Body _body;
        internal readonly Shape _shape;
        internal readonly float _density, _friction, _restitution;
        internal readonly bool _isSensor;
        internal readonly Filter _filter;
        internal Vector2 _lower, _upper;

        internal Fixture(Body body, FixtureDef def)
        {
            _body = body;
            _shape = def.shape.Clone();
            _density = def.density;
            _friction = def.friction;
            _restitution = def.restitution;
            _isSensor = def.isSensor;
            _filter = def.filter;
        }

        public Body GetBody() { return _body; }

        internal void UpdateAABB(float margin)
        {
            _shape.ComputeAABB(_body.GetXf(), out _lower, out _upper);
            _lower -= new Vector2(margin);
            _upper += new Vector2(margin);
        }
    }

    public class Body
    {
        internal readonly World _world;
        internal readonly List<Fixture> _fixtures = new List<Fixture>();
        internal BodyType _type;
        internal Vector2 _c, _localCenter, _v, _force;
        internal float _angle, _w, _torque, _angularDamping;
        internal float _invMass, _invI;
        internal bool _active = true;
        object m_UserData;

        internal Body(World world, BodyDef def)
        {
            _world = world;
            _type = def.type;
            _angle = def.angle;
            _c = def.position;
            ResetMass();
        }

        internal Xf GetXf()
        {
            var xf = new Xf(Vector2.Zero, _angle);
            xf.P = _c - xf.Rotate(_localCenter);
            return xf;
        }

        /// <summary>The body origin in world coordinates.</summary>
        public Vector2 Position { get { return GetXf().P; } }

        public float Rotation { get { return _angle; } }

        public float GetAngle() { return _angle; }

        public Vector2 GetWorldCenter() { return _c; }

        public Vector2 GetWorldPoint(Vector2 localPoint) { return GetXf().Apply(localPoint); }

        public Vector2 GetLinearVelocity() { return _v; }

        public void SetLinearVelocity(Vector2 v)
        {
            if (_type != BodyType.Static) _v = v;
        }

        public void SetAngularVelocity(float w)
        {
            if (_type != BodyType.Static) _w = w;
        }

        public void SetAngularDamping(float damping) { _angularDamping = damping; }

        /// <summary>An inactive body neither moves nor collides; its contacts go with it.</summary>
        public void SetActive(bool flag)
        {
            if (_active == flag) return;
            _active = flag;
            if (!flag) _world.DestroyContactsOf(this);
        }

        public void SetType(BodyType type)
        {
            _type = type;
            if (type == BodyType.Static)
            {
                _v = Vector2.Zero;
                _w = 0;
            }
            ResetMass();
        }

        public void SetTransform(Vector2 position, float angle)
        {
            _angle = angle;
            _c = position + new Xf(Vector2.Zero, angle).Rotate(_localCenter);
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            if (_type != BodyType.Dynamic) return;
            _force += force;
            _torque += MathUtil.Cross(point - _c, force);
        }

        public Fixture CreateFixture(FixtureDef def)
        {
            var fixture = new Fixture(this, def);
            _fixtures.Add(fixture);
            ResetMass();
            return fixture;
        }

        public object GetUserData() { return m_UserData; }

        public void SetUserData(object data) { m_UserData = data; }

        /// <summary>Mass from the fixtures' densities; a dynamic body without any gets one kilogram.</summary>
        void ResetMass()
        {
            Vector2 origin = Position;
            _invMass = _invI = 0;
            _localCenter = Vector2.Zero;
            if (_type != BodyType.Dynamic)
            {
                _c = origin;
                return;
            }
            float mass = 0, inertia = 0;
            Vector2 center = Vector2.Zero;
            foreach (Fixture f in _fixtures)
            {
                if (f._density <= 0) continue;
                f._shape.ComputeMass(f._density, out float m, out Vector2 c, out float i);
                mass += m;
                center += m * c;
                inertia += i;
            }
            if (mass > 0)
            {
                center /= mass;
                inertia -= mass * center.LengthSquared();
                _invMass = 1f / mass;
                _invI = inertia > 0 ? 1f / inertia : 0;
            }
            else
            {
                _invMass = 1;
            }
            _localCenter = center;
            _c = origin + new Xf(Vector2.Zero, _angle).Rotate(center);
        }
    }
}

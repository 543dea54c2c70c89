// Box2D.XNA replacement (no registry serves the library): joints, solved as rows of one degree of
// freedom each (a velocity pass with warm starting, then a position pass).
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public abstract class JointDef
    {
        public Body bodyA, bodyB;
        public bool collideConnected;

        internal abstract Joint Create();
    }

    /// <summary>
    /// Box2D's joints also report their anchors and their reaction force and torque, and they carry
    /// user data. Joints in this stub give only their two bodies.
    /// </summary>
    public abstract class Joint
    {
        internal readonly Body _bodyA, _bodyB;
        internal readonly bool _collideConnected;
        internal readonly Vector2 _localAnchorA, _localAnchorB;

        protected Joint(JointDef def, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            _bodyA = def.bodyA;
            _bodyB = def.bodyB;
            _collideConnected = def.collideConnected;
            _localAnchorA = localAnchorA;
            _localAnchorB = localAnchorB;
        }

        public Body GetBodyA() { return _bodyA; }
        public Body GetBodyB() { return _bodyB; }

        internal abstract void InitVelocity(float dt);
        internal abstract void SolveVelocity(float dt);
        internal abstract bool SolvePosition();

        /// <summary>The anchors relative to each body's centre of mass, in world orientation.</summary>
        protected void Arms(out Vector2 rA, out Vector2 rB)
        {
            rA = new Xf(Vector2.Zero, _bodyA._angle).Rotate(_localAnchorA - _bodyA._localCenter);
            rB = new Xf(Vector2.Zero, _bodyB._angle).Rotate(_localAnchorB - _bodyB._localCenter);
        }

        protected Vector2 Separation(Vector2 rA, Vector2 rB)
        {
            return _bodyB._c + rB - _bodyA._c - rA;
        }

        /// <summary>A row: linear direction d at arms rA, rB, or a pure rotation when d is zero (angular = true).</summary>
        protected struct Row
        {
            public Vector2 D;
            public float AngA, AngB, Mass;

            public Row(Body a, Body b, Vector2 d, float angA, float angB)
            {
                D = d;
                AngA = angA;
                AngB = angB;
                float k = (a._invMass + b._invMass) * d.LengthSquared() + a._invI * angA * angA + b._invI * angB * angB;
                Mass = k > 0 ? 1f / k : 0;
            }

            public static Row Linear(Body a, Body b, Vector2 d, Vector2 rA, Vector2 rB, Vector2 sep)
            {
                return new Row(a, b, d, MathUtil.Cross(rA + sep, d), MathUtil.Cross(rB, d));
            }

            public static Row Angular(Body a, Body b) { return new Row(a, b, Vector2.Zero, 1, 1); }

            public float Cdot(Body a, Body b)
            {
                return Vector2.Dot(D, b._v - a._v) + AngB * b._w - AngA * a._w;
            }

            public void Apply(Body a, Body b, float impulse)
            {
                a._v -= a._invMass * impulse * D;
                a._w -= a._invI * AngA * impulse;
                b._v += b._invMass * impulse * D;
                b._w += b._invI * AngB * impulse;
            }

            /// <summary>Moves the bodies to remove the position error c.</summary>
            public void Correct(Body a, Body b, float c)
            {
                float impulse = -Mass * c;
                a._c -= a._invMass * impulse * D;
                a._angle -= a._invI * AngA * impulse;
                b._c += b._invMass * impulse * D;
                b._angle += b._invI * AngB * impulse;
            }
        }

        protected const float Slop = 0.005f;
        protected const float AngularSlop = 2f / 180f * MathHelper.Pi;
        protected const float MaxCorrection = 0.2f;

        /// <summary>
        /// Drives the joint's free row toward the motor speed within the motor's impulse, then
        /// keeps its value (angle or translation) inside the limits by pushing only outwards.
        /// </summary>
        protected void SolveMotorAndLimit(Row row, bool motor, float speed, float maxImpulse, ref float motorImpulse,
                                          bool limit, float value, float lower, float upper, ref float limitImpulse)
        {
            if (motor)
                SolveRow(_bodyA, _bodyB, row, speed, ref motorImpulse, -maxImpulse, maxImpulse);
            if (!limit)
                return;
            if (value <= lower)
                SolveRow(_bodyA, _bodyB, row, 0, ref limitImpulse, 0, float.MaxValue);
            else if (value >= upper)
                SolveRow(_bodyA, _bodyB, row, 0, ref limitImpulse, float.MinValue, 0);
            else
            {
                row.Apply(_bodyA, _bodyB, -limitImpulse);
                limitImpulse = 0;
            }
        }

        /// <summary>Solves a 1D row toward target velocity, clamping the total impulse.</summary>
        protected static void SolveRow(Body a, Body b, Row row, float target, ref float total, float min, float max)
        {
            float lambda = -row.Mass * (row.Cdot(a, b) - target);
            float old = total;
            total = MathHelper.Clamp(old + lambda, min, max);
            row.Apply(a, b, total - old);
        }
    }

    /// <summary>
    /// Box2D's distance joint definition also has a frequency and a damping ratio that turn the
    /// joint into a spring. This stub has neither, so its distance joint is always rigid.
    /// </summary>
    public class DistanceJointDef : JointDef
    {
        public Vector2 localAnchorA, localAnchorB;
        public float length = 1;

        public void Initialize(Body b1, Body b2, Vector2 anchorA, Vector2 anchorB)
        {
            bodyA = b1;
            bodyB = b2;
            localAnchorA = b1.GetXf().InvApply(anchorA);
            localAnchorB = b2.GetXf().InvApply(anchorB);
            length = (anchorB - anchorA).Length();
        }

        internal override Joint Create() { return new DistanceJoint(this); }
    }

    /// <summary>Keeps the anchors at their starting distance.</summary>
    public class DistanceJoint : Joint
    {
        readonly float m_Length;
        float m_Impulse;
        Row m_Row;

        internal DistanceJoint(DistanceJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
        {
            m_Length = def.length;
        }

        Row Build()
        {
            Arms(out Vector2 rA, out Vector2 rB);
            Vector2 u = MathUtil.Normalized(Separation(rA, rB));
            if (u == Vector2.Zero) u = Vector2.UnitX;
            return Row.Linear(_bodyA, _bodyB, u, rA, rB, Vector2.Zero);
        }

        internal override void InitVelocity(float dt)
        {
            m_Row = Build();
            // Before warm starting, Box2D scales the kept impulse by the ratio of this step's
            // length to the last step's length. This stub applies it unscaled, as the revolute and
            // prismatic joints below also do, so the result matches only while the step length
            // stays fixed.
            m_Row.Apply(_bodyA, _bodyB, m_Impulse);
        }

        internal override void SolveVelocity(float dt)
        {
            SolveRow(_bodyA, _bodyB, m_Row, 0, ref m_Impulse, float.MinValue, float.MaxValue);
        }

        internal override bool SolvePosition()
        {
            Arms(out Vector2 rA, out Vector2 rB);
            float c = MathHelper.Clamp(Separation(rA, rB).Length() - m_Length, -MaxCorrection, MaxCorrection);
            Build().Correct(_bodyA, _bodyB, c);
            return Math.Abs(c) < Slop;
        }
    }

    public class RevoluteJointDef : JointDef
    {
        public Vector2 localAnchorA, localAnchorB;
        public float referenceAngle;
        public bool enableLimit, enableMotor;
        public float lowerAngle, upperAngle, maxMotorTorque, motorSpeed;

        public void Initialize(Body b1, Body b2, Vector2 anchor)
        {
            bodyA = b1;
            bodyB = b2;
            localAnchorA = b1.GetXf().InvApply(anchor);
            localAnchorB = b2.GetXf().InvApply(anchor);
            referenceAngle = b2.GetAngle() - b1.GetAngle();
        }

        internal override Joint Create() { return new RevoluteJoint(this); }
    }

    /// <summary>Pins the anchors together; the angle may be limited and driven by a motor.</summary>
    public class RevoluteJoint : Joint
    {
        /// <summary>
        /// Box2D's revolute joint can switch its limit, change its limits and motor torque, and
        /// report its angle and speed. Here the limit and the maximum torque are fixed at creation,
        /// and only the motor switch and the motor speed can change.
        /// </summary>
        readonly float m_ReferenceAngle, m_Lower, m_Upper, m_MaxMotorTorque;
        readonly bool m_EnableLimit;
        bool m_EnableMotor;
        float m_MotorSpeed;
        float m_ImpulseX, m_ImpulseY, m_MotorImpulse, m_LimitImpulse;
        Row m_RowX, m_RowY, m_RowAngle;

        internal RevoluteJoint(RevoluteJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
        {
            m_ReferenceAngle = def.referenceAngle;
            m_EnableLimit = def.enableLimit;
            m_Lower = def.lowerAngle;
            m_Upper = def.upperAngle;
            m_EnableMotor = def.enableMotor;
            m_MaxMotorTorque = def.maxMotorTorque;
            m_MotorSpeed = def.motorSpeed;
        }

        public void EnableMotor(bool flag) { m_EnableMotor = flag; }

        public void SetMotorSpeed(float speed) { m_MotorSpeed = speed; }

        float Angle { get { return _bodyB._angle - _bodyA._angle - m_ReferenceAngle; } }

        internal override void InitVelocity(float dt)
        {
            Arms(out Vector2 rA, out Vector2 rB);
            m_RowX = Row.Linear(_bodyA, _bodyB, Vector2.UnitX, rA, rB, Vector2.Zero);
            m_RowY = Row.Linear(_bodyA, _bodyB, Vector2.UnitY, rA, rB, Vector2.Zero);
            m_RowAngle = Row.Angular(_bodyA, _bodyB);
            if (!m_EnableMotor) m_MotorImpulse = 0;
            if (!m_EnableLimit) m_LimitImpulse = 0;
            m_RowX.Apply(_bodyA, _bodyB, m_ImpulseX);
            m_RowY.Apply(_bodyA, _bodyB, m_ImpulseY);
            m_RowAngle.Apply(_bodyA, _bodyB, m_MotorImpulse + m_LimitImpulse);
        }

        internal override void SolveVelocity(float dt)
        {
            SolveMotorAndLimit(m_RowAngle, m_EnableMotor, m_MotorSpeed, m_MaxMotorTorque * dt, ref m_MotorImpulse,
                               m_EnableLimit, m_EnableLimit ? Angle : 0, m_Lower, m_Upper, ref m_LimitImpulse);
            SolveRow(_bodyA, _bodyB, m_RowX, 0, ref m_ImpulseX, float.MinValue, float.MaxValue);
            SolveRow(_bodyA, _bodyB, m_RowY, 0, ref m_ImpulseY, float.MinValue, float.MaxValue);
        }

        internal override bool SolvePosition()
        {
            float angularError = 0;
            if (m_EnableLimit)
            {
                float angle = Angle;
                float c = angle < m_Lower ? angle - m_Lower : angle > m_Upper ? angle - m_Upper : 0;
                angularError = Math.Abs(c);
                // Box2D clamps an angular limit correction to eight degrees (about 0.14 radians)
                // and stops short of the limit by the angular slop. This stub corrects the whole
                // error, up to 0.5 radians per pass.
                Row.Angular(_bodyA, _bodyB).Correct(_bodyA, _bodyB, MathHelper.Clamp(c, -0.5f, 0.5f));
            }
            Arms(out Vector2 rA, out Vector2 rB);
            Vector2 sep = Separation(rA, rB);
            Row.Linear(_bodyA, _bodyB, Vector2.UnitX, rA, rB, Vector2.Zero).Correct(_bodyA, _bodyB, sep.X);
            Arms(out rA, out rB);
            sep = Separation(rA, rB);
            Row.Linear(_bodyA, _bodyB, Vector2.UnitY, rA, rB, Vector2.Zero).Correct(_bodyA, _bodyB, sep.Y);
            return sep.Length() < Slop && angularError < AngularSlop;
        }
    }

    public class PrismaticJointDef : JointDef
    {
        public Vector2 localAnchorA, localAnchorB, localAxis1 = Vector2.UnitX;
        public float referenceAngle;
        public bool enableLimit, enableMotor;
        public float lowerTranslation, upperTranslation, maxMotorForce, motorSpeed;

        public void Initialize(Body b1, Body b2, Vector2 anchor, Vector2 axis)
        {
            bodyA = b1;
            bodyB = b2;
            localAnchorA = b1.GetXf().InvApply(anchor);
            localAnchorB = b2.GetXf().InvApply(anchor);
            localAxis1 = b1.GetXf().InvRotate(MathUtil.Normalized(axis));
            referenceAngle = b2.GetAngle() - b1.GetAngle();
        }

        internal override Joint Create() { return new PrismaticJoint(this); }
    }

    /// <summary>Lets B slide along A's axis without turning; the slide may be limited and driven by a motor.</summary>
    public class PrismaticJoint : Joint
    {
        readonly Vector2 m_LocalAxis;
        readonly float m_ReferenceAngle, m_Lower, m_Upper;
        /// <summary>
        /// Box2D's prismatic joint can switch its motor and its limit and change its limits after
        /// creation. Here both switches and the limits are fixed at creation, and only the motor
        /// speed and the maximum force can change.
        /// </summary>
        readonly bool m_EnableLimit, m_EnableMotor;
        float m_MaxMotorForce, m_MotorSpeed;
        float m_PerpImpulse, m_AngleImpulse, m_MotorImpulse, m_LimitImpulse;
        Row m_RowPerp, m_RowAngle, m_RowAxis;

        internal PrismaticJoint(PrismaticJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
        {
            m_LocalAxis = def.localAxis1;
            m_ReferenceAngle = def.referenceAngle;
            m_EnableLimit = def.enableLimit;
            m_Lower = def.lowerTranslation;
            m_Upper = def.upperTranslation;
            m_EnableMotor = def.enableMotor;
            m_MaxMotorForce = def.maxMotorForce;
            m_MotorSpeed = def.motorSpeed;
        }

        public float GetJointTranslation()
        {
            Arms(out Vector2 rA, out Vector2 rB);
            return Vector2.Dot(Separation(rA, rB), Axis);
        }

        public float GetMotorSpeed() { return m_MotorSpeed; }

        public void SetMotorSpeed(float speed) { m_MotorSpeed = speed; }

        public void SetMaxMotorForce(float force) { m_MaxMotorForce = force; }

        Vector2 Axis { get { return new Xf(Vector2.Zero, _bodyA._angle).Rotate(m_LocalAxis); } }

        void Build()
        {
            Arms(out Vector2 rA, out Vector2 rB);
            Vector2 sep = Separation(rA, rB), axis = Axis;
            m_RowPerp = Row.Linear(_bodyA, _bodyB, new Vector2(-axis.Y, axis.X), rA, rB, sep);
            m_RowAxis = Row.Linear(_bodyA, _bodyB, axis, rA, rB, sep);
            m_RowAngle = Row.Angular(_bodyA, _bodyB);
        }

        internal override void InitVelocity(float dt)
        {
            Build();
            if (!m_EnableMotor) m_MotorImpulse = 0;
            if (!m_EnableLimit) m_LimitImpulse = 0;
            m_RowPerp.Apply(_bodyA, _bodyB, m_PerpImpulse);
            m_RowAngle.Apply(_bodyA, _bodyB, m_AngleImpulse);
            m_RowAxis.Apply(_bodyA, _bodyB, m_MotorImpulse + m_LimitImpulse);
        }

        internal override void SolveVelocity(float dt)
        {
            SolveMotorAndLimit(m_RowAxis, m_EnableMotor, m_MotorSpeed, m_MaxMotorForce * dt, ref m_MotorImpulse,
                               m_EnableLimit, m_EnableLimit ? GetJointTranslation() : 0, m_Lower, m_Upper, ref m_LimitImpulse);
            SolveRow(_bodyA, _bodyB, m_RowPerp, 0, ref m_PerpImpulse, float.MinValue, float.MaxValue);
            SolveRow(_bodyA, _bodyB, m_RowAngle, 0, ref m_AngleImpulse, float.MinValue, float.MaxValue);
        }

        internal override bool SolvePosition()
        {
            float angle = _bodyB._angle - _bodyA._angle - m_ReferenceAngle;
            Row.Angular(_bodyA, _bodyB).Correct(_bodyA, _bodyB, MathHelper.Clamp(angle, -0.5f, 0.5f));

            Build();
            Arms(out Vector2 rA, out Vector2 rB);
            Vector2 sep = Separation(rA, rB), axis = Axis;
            float perp = Vector2.Dot(sep, new Vector2(-axis.Y, axis.X));
            m_RowPerp.Correct(_bodyA, _bodyB, MathHelper.Clamp(perp, -MaxCorrection, MaxCorrection));

            float limitError = 0;
            if (m_EnableLimit)
            {
                Build();
                float t = GetJointTranslation();
                float c = t < m_Lower ? t - m_Lower : t > m_Upper ? t - m_Upper : 0;
                limitError = Math.Abs(c);
                m_RowAxis.Correct(_bodyA, _bodyB, MathHelper.Clamp(c, -MaxCorrection, MaxCorrection));
            }
            return Math.Abs(perp) < Slop && Math.Abs(angle) < AngularSlop && limitError < Slop;
        }
    }
}

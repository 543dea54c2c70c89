/*
 * Keeps a 3D camera's position, look-at target and yaw, pitch and roll, and builds a view matrix
 * from them on request. Setters only store values and raise a dirty flag. ConstructViewMatrix
 * rebuilds the cached matrix when that flag is set, either with Matrix.CreateLookAt or from
 * rotated basis vectors. GetViewMatrix only returns the cache, so ConstructViewMatrix must run
 * after setters for changes to show.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx._3D
{
    public class Camera
    {
        /// <summary>
        /// Base axes, fixed after construction; the defaults are up +Y, look +Z and right +X.
        /// </summary>
        private readonly Vector3 m_LookVec;
        private readonly Vector3 m_RightVec;
        private readonly Vector3 m_UpVec;

        /// <summary>
        /// Until a setter is called and a build runs, this holds the default all-zero matrix.
        /// </summary>
        private Matrix m_CurrentView;
        private Vector3 m_LookAt;
        private float m_Pitch;
        private Vector3 m_Position;
        private bool m_PositionUpdated;
        private float m_Roll;
        private float m_Yaw;

        public Camera()
        {
            m_UpVec = new Vector3(0.0f, 1.0f, 0.0f);
            m_LookVec = new Vector3(0.0f, 0.0f, 1.0f);
            m_RightVec = new Vector3(1.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// The given axes are used as passed, without normalizing or checking that they are at
        /// right angles.
        /// </summary>
        public Camera(Vector3 up, Vector3 look, Vector3 right)
        {
            m_UpVec = up;
            m_LookVec = look;
            m_RightVec = right;
        }

        public void SetPosition(Vector3 pos)
        {
            m_Position = pos;
            m_PositionUpdated = true;
        }

        public void SetRotation(float yaw, float pitch, float roll)
        {
            m_Yaw = yaw;
            m_Pitch = pitch;
            m_Roll = roll;
            m_PositionUpdated = true;
        }

        public void SetLookAt(Vector3 lookAt)
        {
            m_LookAt = lookAt;
            m_PositionUpdated = true;
        }

        public Matrix GetViewMatrix()
        {
            return m_CurrentView;
        }

        public void ConstructViewMatrix(ViewMatrixCalculation calc)
        {
            if (m_PositionUpdated)
            {
                // The flag is cleared even if calc matches neither branch, in which case the
                // cached view stays unchanged.
                m_PositionUpdated = false;

                if (calc == ViewMatrixCalculation.LOOKAT)
                {
                    // The look-at mode uses the unrotated base up vector and ignores yaw, pitch
                    // and roll.
                    m_CurrentView = Matrix.CreateLookAt(m_Position, m_LookAt, m_UpVec);
                }
                else if (calc == ViewMatrixCalculation.ROTATION)
                {
                    var up = m_UpVec;
                    var look = m_LookVec;
                    var right = m_RightVec;

                    // Yaw, pitch, roll are applied in that order, each about the axes as the earlier
                    // rotations left them, so the three stay at right angles.
                    var yRot = Matrix.CreateFromAxisAngle(m_UpVec, m_Yaw);
                    Vector3.Transform(ref look, ref yRot, out look);
                    Vector3.Transform(ref right, ref yRot, out right);

                    var pitch = Matrix.CreateFromAxisAngle(right, m_Pitch);
                    Vector3.Transform(ref look, ref pitch, out look);
                    Vector3.Transform(ref up, ref pitch, out up);

                    var roll = Matrix.CreateFromAxisAngle(look, m_Roll);
                    Vector3.Transform(ref right, ref roll, out right);
                    Vector3.Transform(ref up, ref roll, out up);

                    // The rotated axes fill the columns, and the translation row moves the camera
                    // to the origin. For example, zero angles with position (0,0,5) give M43 = -5,
                    // so the point (0,0,5) maps to z = 0.
                    var matrix = Matrix.Identity;
                    matrix.M11 = right.X;
                    matrix.M12 = up.X;
                    matrix.M13 = look.X;
                    matrix.M21 = right.Y;
                    matrix.M22 = up.Y;
                    matrix.M23 = look.Y;
                    matrix.M31 = right.Z;
                    matrix.M32 = up.Z;
                    matrix.M33 = look.Z;
                    matrix.M41 = -Vector3.Dot(m_Position, right);
                    matrix.M42 = -Vector3.Dot(m_Position, up);
                    matrix.M43 = -Vector3.Dot(m_Position, look);

                    m_CurrentView = matrix;
                }
            }
        }
    }
}

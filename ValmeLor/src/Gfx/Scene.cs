/*
 * Holds 2D and 3D nodes with a camera. Every camera setter and every 3D node addition rebuilds the
 * view matrix and pushes it, with the manager's projection, to all 3D nodes. DrawScene draws the
 * 3D nodes against an identity parent, then draws the 2D nodes in one SpriteBatch pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx._3D;
using ValmeLor.Physics;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace ValmeLor.Gfx
{
	public class Scene
	{
		private readonly List<IDrawableNode> m_2DNodes = new List<IDrawableNode>();
		private readonly List<I3DNode> m_3DNodes = new List<I3DNode>();
		private readonly Camera m_Camera;

		/// <summary>
		/// Read by each UpdateCamera, so a change takes effect on the next camera setter or node
		/// addition.
		/// </summary>
		public ViewMatrixCalculation ViewCalculation;
		private Vector3 m_CameraLookAt;
		private Vector3 m_CameraPosition;
		private Matrix m_ViewMatrix;

		public Scene()
		{
			m_Camera = new Camera();
		}

		public void Add3DNode(I3DNode node)
		{
			m_3DNodes.Add(node);
			UpdateCamera();
		}

		public void SetCameraPosition(Vector3 pos)
		{
			m_Camera.SetPosition(pos);
			UpdateCamera();
		}

		public void SetCameraLookAt(Vector3 pos)
		{
			m_Camera.SetLookAt(pos);
			UpdateCamera();
		}

		public void SetCameraRotation(Vector3 rot)
		{
			// The vector's X, Y and Z are passed in the order Y, X, Z.
			m_Camera.SetRotation(rot.Y, rot.X, rot.Z);
			UpdateCamera();
		}

		private void UpdateCamera()
		{
			m_Camera.ConstructViewMatrix(ViewCalculation);
			m_ViewMatrix = m_Camera.GetViewMatrix();

			foreach (I3DNode node in m_3DNodes)
			{
				node.UpdateEffectDetails(m_ViewMatrix, GraphicsManager.Manager.GetProjectionMatrix());
			}
		}

		public Boolean DrawScene(SpriteBatch sb)
		{
			foreach (I3DNode node in m_3DNodes)
			{
				node.Draw(Matrix.Identity);
			}

			// Begin and End are skipped entirely when there are no 2D nodes.
			if (m_2DNodes.Count > 0)
			{
				sb.Begin();

				foreach (IDrawableNode node in m_2DNodes)
				{
					node.Draw(sb);
				}

				sb.End();
			}

			// Always returns false.
			return false;
		}
	}
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValmeLor.Gfx._3D
{
	/// <summary>
	/// A loaded model in the scene graph, drawn with the scene camera's matrices.
	/// </summary>
	public class ModelNode : I3DNode
	{
		private readonly Model m_Model;
		private Matrix m_View = Matrix.Identity;
		private Matrix m_Projection = Matrix.Identity;

		public ModelNode( Model model, GraphicsDevice device )
		{
			m_Model = model;
			Scale = Vector3.One;
		}

		public Vector3 Position { get; set; }
		public Vector3 Rotation { get; set; }
		public Vector3 Scale { get; set; }
		public BoundingBox Bounds { get; set; }
		public List<I3DNode> Children { get; set; }

		public void AddChildNode( I3DNode node )
		{
		}

		public void RemoveChildNode( I3DNode node )
		{
		}

		public void UpdateEffectDetails( Matrix viewMatrix, Matrix projectionMatrix )
		{
			m_View = viewMatrix;
			m_Projection = projectionMatrix;
		}

		/// <summary>
		/// Draws the model scaled, turned and placed by its own properties, under the parent's matrix.
		/// </summary>
		public void Draw( Matrix parentMatrix )
		{
			Matrix world = Matrix.CreateScale( Scale ) * Matrix.CreateFromYawPitchRoll( Rotation.Y, Rotation.X, Rotation.Z ) *
			               Matrix.CreateTranslation( Position ) * parentMatrix;
			m_Model.Draw( world, m_View, m_Projection );
		}

		public Boolean IsColliding( I3DNode node )
		{
			return false;
		}

		public BoundingBox GetBounds()
		{
			return new BoundingBox();
		}
	}
}

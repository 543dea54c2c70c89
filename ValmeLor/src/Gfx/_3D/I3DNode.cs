/*
 * Declares the contract for 3D nodes: a transform, bounds and a child list, drawn relative to a
 * parent matrix and given view and projection matrices. ViewMatrixCalculation chooses between a
 * rotation-based camera and a look-at camera.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx._3D
{
	public enum ViewMatrixCalculation  { ROTATION, LOOKAT }; 

	public interface I3DNode
	{
		Vector3 Position {get; set;}
		Vector3 Rotation { get; set; }
		Vector3 Scale { get; set; }
		BoundingBox Bounds { get; set; }
		List<I3DNode> Children{ get; set;}

		void AddChildNode(I3DNode node);
		void RemoveChildNode(I3DNode node);
		void UpdateEffectDetails(Matrix viewMatrix, Matrix projectionMatrix);
		void Draw(Matrix parentMatrix);
		Boolean IsColliding(I3DNode node);
		BoundingBox GetBounds();
	}
}

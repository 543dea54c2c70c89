using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
///   Class describing a cube in three dimenions - has dimensions - width, height and depth - relative to size base in scene graph
/// </summary>
namespace ValmeLor.Gfx._3D
{
    //Type of node in scene graph
    public class BoxNode : I3DNode
    {
        /// <summary>
        /// Six faces of two triangles each, three vertices per triangle: 6 * 2 * 3 = 36.
        /// </summary>
        private const int number_of_vertices = 36;
        private readonly BasicEffect m_Effect;
        private readonly GraphicsDevice m_GraphicsDevice;
        private VertexPositionNormalTexture[] cubeVertices;
        private VertexBuffer m_VertexBuffer;
        private VertexDeclaration vertexDeclaration;
        private readonly Vector3 m_HalfSize;

        /// <summary>
        ///   Method to construct the node
        /// </summary>
        public BoxNode(float width, float height, float depth, GraphicsDevice device)
        {
            Scale = new Vector3(1f, 1f, 1f);
            m_HalfSize = new Vector3(width, height, depth) / 2f;
            m_GraphicsDevice = device;
            m_Effect = new BasicEffect(m_GraphicsDevice);
            // A high ambient term keeps faces lit from any angle; LightingEnabled below makes
            // these values take effect.
            m_Effect.AmbientLightColor = new Vector3(0.7f, 0.7f, 0.7f);
            m_Effect.DiffuseColor = new Vector3(1f, 1f, 1f);
            m_Effect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
            m_Effect.SpecularPower = 5.0f;
            m_Effect.Alpha = 1f;
            m_Effect.LightingEnabled = true;

            CreateBox();
        }

        #region Properties

        /// <summary>
        ///   Transform variable for position relative to parent 
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        ///   Transform variable for rotation relative to parent
        /// </summary>
        public Vector3 Rotation { get; set; }

        /// <summary>
        ///   Transform variable for scale relative to parent 
        /// </summary>
        public Vector3 Scale { get; set; }

        /// <summary>
        ///   Collection of child nodes - should not be used with drawable node type
        /// </summary>
	public List<I3DNode> Children { get; set; }

        /// <summary>
        ///   Method to add a child node to the drawable node - should not be used with drawable node type
        /// </summary>
        public void AddChildNode(I3DNode node)
        {
        }

        /// <summary>
        ///   Method to remove a child node - should not be used with drawable node type
        /// </summary>
        public void RemoveChildNode(I3DNode node)
        {
        }

        #endregion

        /// <summary>
        ///   Method to assign the view and projectiom matrices to the effect
        /// </summary>
        public void UpdateEffectDetails(Matrix viewMatrix, Matrix projectionMatrix)
        {
            m_Effect.View = viewMatrix;
            m_Effect.Projection = projectionMatrix;
        }
 
        /// <summary>
        ///   Method to draw itself with absolute coordinates: sized, scaled, turned and placed by its
        ///   own properties, under the parent's matrix
        /// </summary>
        public void Draw(Matrix parentMatrix)
        {
            m_Effect.World = Matrix.CreateScale(m_HalfSize * Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) *
                             Matrix.CreateTranslation(Position) * parentMatrix;
            // The buffer is bound before each pass so the draw call reads this cube's vertices,
            // not whatever another node left on the device.
            m_GraphicsDevice.SetVertexBuffer(m_VertexBuffer);

            foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Twelve triangles from the start of the buffer consume all 36 vertices.
                m_GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);
            }
        }

        /// <summary>
        /// Transform property for bounds of volume being used
        /// </summary>
        public BoundingBox Bounds { get; set; }

        public bool IsColliding(I3DNode node)
        {
            return false;
        }

        /// <summary>
        ///   Method to return the transformed bounds of the node in absolute coordinates
        /// </summary>
        public BoundingBox GetBounds()
        {
            return new BoundingBox();
        }

        /// <summary>
        ///   Method to make a list of vertices and create the volume geometry
        /// </summary>
        private void CreateBox()
        {
            // Offsets 0, 12 and 24 follow the sizes of the fields before them: a Vector3 is 12
            // bytes, so Position is 0..11, Normal 12..23 and the Vector2 texture coordinate
            // 24..31, 32 bytes per vertex.
            vertexDeclaration = new VertexDeclaration(new[]
                                                          {
                                                              new VertexElement(0, VertexElementFormat.Vector3,
                                                                                VertexElementUsage.Position, 0),
                                                              new VertexElement(12, VertexElementFormat.Vector3,
                                                                                VertexElementUsage.Normal, 0),
                                                              new VertexElement(24, VertexElementFormat.Vector2,
                                                                                VertexElementUsage.TextureCoordinate, 0)
                                                          });

            m_VertexBuffer = new VertexBuffer(m_GraphicsDevice, vertexDeclaration, number_of_vertices, BufferUsage.None);

            cubeVertices = new VertexPositionNormalTexture[number_of_vertices];

            // Corners lie at plus or minus 1 on each axis, a 2-unit cube centred on the origin;
            // Draw scales it by half the width, height and depth.
            var topLeftFront = new Vector3(-1.0f, 1.0f, 1.0f);
            var bottomLeftFront = new Vector3(-1.0f, -1.0f, 1.0f);
            var topRightFront = new Vector3(1.0f, 1.0f, 1.0f);
            var bottomRightFront = new Vector3(1.0f, -1.0f, 1.0f);
            var topLeftBack = new Vector3(-1.0f, 1.0f, -1.0f);
            var topRightBack = new Vector3(1.0f, 1.0f, -1.0f);
            var bottomLeftBack = new Vector3(-1.0f, -1.0f, -1.0f);
            var bottomRightBack = new Vector3(1.0f, -1.0f, -1.0f);

            var texTopLeft = new Vector2(0.0f, 0.0f);
            var texTopRight = new Vector2(1.0f, 0.0f);
            var texBottomLeft = new Vector2(0.0f, 1.0f);
            var texBottomRight = new Vector2(1.0f, 1.0f);

            var frontNormal = new Vector3(0.0f, 0.0f, 1.0f);
            var backNormal = new Vector3(0.0f, 0.0f, -1.0f);
            var topNormal = new Vector3(0.0f, 1.0f, 0.0f);
            var bottomNormal = new Vector3(0.0f, -1.0f, 0.0f);
            var leftNormal = new Vector3(-1.0f, 0.0f, 0.0f);
            var rightNormal = new Vector3(1.0f, 0.0f, 0.0f);

            // Each face repeats its corners rather than sharing them so every vertex can carry
            // that face's own normal for flat lighting.
            cubeVertices[0] = new VertexPositionNormalTexture(topLeftFront, frontNormal, texTopLeft);
            cubeVertices[1] = new VertexPositionNormalTexture(bottomLeftFront, frontNormal, texBottomLeft);
            cubeVertices[2] = new VertexPositionNormalTexture(topRightFront, frontNormal, texTopRight);
            cubeVertices[3] = new VertexPositionNormalTexture(bottomLeftFront, frontNormal, texBottomLeft);
            cubeVertices[4] = new VertexPositionNormalTexture(bottomRightFront, frontNormal, texBottomRight);
            cubeVertices[5] = new VertexPositionNormalTexture(topRightFront, frontNormal, texTopRight);

            cubeVertices[6] = new VertexPositionNormalTexture(topLeftBack, backNormal, texTopRight);
            cubeVertices[7] = new VertexPositionNormalTexture(topRightBack, backNormal, texTopLeft);
            cubeVertices[8] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, texBottomRight);
            cubeVertices[9] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, texBottomRight);
            cubeVertices[10] = new VertexPositionNormalTexture(topRightBack, backNormal, texTopLeft);
            cubeVertices[11] = new VertexPositionNormalTexture(bottomRightBack, backNormal, texBottomLeft);

            cubeVertices[12] = new VertexPositionNormalTexture(topLeftFront, topNormal, texBottomLeft);
            cubeVertices[13] = new VertexPositionNormalTexture(topRightBack, topNormal, texTopRight);
            cubeVertices[14] = new VertexPositionNormalTexture(topLeftBack, topNormal, texTopLeft);
            cubeVertices[15] = new VertexPositionNormalTexture(topLeftFront, topNormal, texBottomLeft);
            cubeVertices[16] = new VertexPositionNormalTexture(topRightFront, topNormal, texBottomRight);
            cubeVertices[17] = new VertexPositionNormalTexture(topRightBack, topNormal, texTopRight);

            cubeVertices[18] = new VertexPositionNormalTexture(bottomLeftFront, bottomNormal, texTopLeft);
            cubeVertices[19] = new VertexPositionNormalTexture(bottomLeftBack, bottomNormal, texBottomLeft);
            cubeVertices[20] = new VertexPositionNormalTexture(bottomRightBack, bottomNormal, texBottomRight);
            cubeVertices[21] = new VertexPositionNormalTexture(bottomLeftFront, bottomNormal, texTopLeft);
            cubeVertices[22] = new VertexPositionNormalTexture(bottomRightBack, bottomNormal, texBottomRight);
            cubeVertices[23] = new VertexPositionNormalTexture(bottomRightFront, bottomNormal, texTopRight);

            cubeVertices[24] = new VertexPositionNormalTexture(topLeftFront, leftNormal, texTopRight);
            cubeVertices[25] = new VertexPositionNormalTexture(bottomLeftBack, leftNormal, texBottomLeft);
            cubeVertices[26] = new VertexPositionNormalTexture(bottomLeftFront, leftNormal, texBottomRight);
            cubeVertices[27] = new VertexPositionNormalTexture(topLeftBack, leftNormal, texTopLeft);
            cubeVertices[28] = new VertexPositionNormalTexture(bottomLeftBack, leftNormal, texBottomLeft);
            cubeVertices[29] = new VertexPositionNormalTexture(topLeftFront, leftNormal, texTopRight);

            cubeVertices[30] = new VertexPositionNormalTexture(topRightFront, rightNormal, texTopLeft);
            cubeVertices[31] = new VertexPositionNormalTexture(bottomRightFront, rightNormal, texBottomLeft);
            cubeVertices[32] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, texBottomRight);
            cubeVertices[33] = new VertexPositionNormalTexture(topRightBack, rightNormal, texTopRight);
            cubeVertices[34] = new VertexPositionNormalTexture(topRightFront, rightNormal, texTopLeft);
            cubeVertices[35] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, texBottomRight);

            // The array is copied into the vertex buffer once; changing cubeVertices afterwards
            // has no effect on drawing.
            m_VertexBuffer.SetData(cubeVertices);
        }
    }
}

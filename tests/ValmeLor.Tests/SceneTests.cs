/*
 * Checks the 3D scene by drawing real frames through the shared engine fixture and sampling screen
 * pixels: each scene test registers a probe screen, puts one node in its scene, renders a frame
 * and asserts whether given pixels are black. Later steps change the node or camera, render one
 * more frame and sample again. Two tests work without drawing: one checks a camera's view matrix
 * directly, and one reads the physics world's private space to count its steps.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using ValmeLor.Gfx._3D;
using Xunit;

namespace ValmeLor.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel, so the pixels
    /// read back come only from the current test's frames.
    /// </summary>
    [Collection("Engine")]
    public class SceneTests
    {
        readonly EngineFixture m_Engine;

        public SceneTests(EngineFixture engine)
        {
            m_Engine = engine;
            // xUnit builds a new instance for every test, so this clears screens from earlier
            // tests before each one.
            engine.ClearScreens();
        }

        /// <summary>A one-triangle model built in code: no model asset is served here.</summary>
        Model Triangle()
        {
            GraphicsDevice device = m_Engine.Game.GraphicsDevice;
            var vertices = new VertexBuffer(device, typeof(VertexPositionColor), 3, BufferUsage.None);
            vertices.SetData(new[] { new VertexPositionColor(new Vector3(-1, -1, 0), Color.Red), new VertexPositionColor(new Vector3(0, 1, 0), Color.Red),
                                     new VertexPositionColor(new Vector3(1, -1, 0), Color.Red) });
            var indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
            indices.SetData(new short[] { 0, 1, 2 });
            var part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 3, PrimitiveCount = 1 };
            var mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            // BasicEffect leaves lighting off by default, so the vertex colour reaches the screen
            // unchanged and the pixel can equal Color.Red exactly.
            part.Effect = new BasicEffect(device) { VertexColorEnabled = true };
            var bone = new ModelBone { Transform = Matrix.Identity, Index = 0 };
            mesh.ParentBone = bone;
            var model = new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            model.Root = bone;
            return model;
        }

        /// <summary>A screen whose scene holds the node, seen from 5 units in front of the origin.</summary>
        Scene SceneLookingAt(I3DNode node)
        {
            var screen = new ProbeScreen();
            ScreenManager.Manager.RegisterScreen(screen);
            screen.SceneGraph.ViewCalculation = ViewMatrixCalculation.LOOKAT;
            screen.SceneGraph.Add3DNode(node);
            screen.SceneGraph.SetCameraPosition(new Vector3(0, 0, 5));
            screen.SceneGraph.SetCameraLookAt(Vector3.Zero);
            // One rendered frame makes the screen's pixels show the new scene before the caller
            // samples them.
            m_Engine.Frames(1);
            return screen.SceneGraph;
        }

        [Fact]
        public void TheSceneDrawsItsBoxWithTheCamerasLookAtAndRotation()
        {
            Scene scene = SceneLookingAt(GraphicsManager.Manager.CreateBoxNode(1, 1, 1));
            // (400, 240) is the pixel the camera looks through towards the origin; (5, 5) is a
            // corner far outside a unit box five units away.
            Assert.NotEqual(Color.Black, m_Engine.Pixel(400, 240));
            Assert.Equal(Color.Black, m_Engine.Pixel(5, 5));

            // Turned half round, the camera looks away from the box.
            scene.ViewCalculation = ViewMatrixCalculation.ROTATION;
            scene.SetCameraRotation(new Vector3(0, MathHelper.Pi, 0));
            m_Engine.Frames(1);
            Assert.Equal(Color.Black, m_Engine.Pixel(400, 240));
            scene.SetCameraRotation(Vector3.Zero);
            m_Engine.Frames(1);
            // This assertion only passes if the rotation camera's unrotated view, from (0, 0, 5),
            // faces back towards the origin.
            Assert.NotEqual(Color.Black, m_Engine.Pixel(400, 240));
        }

        [Fact]
        public void AModelNodeIsDrawnWhereItIsPlaced()
        {
            var node = new ModelNode(Triangle(), m_Engine.Game.GraphicsDevice);
            SceneLookingAt(node);
            // The triangle spans x from -1 to 1 around the origin, so the centre pixel falls
            // inside it.
            Assert.Equal(Color.Red, m_Engine.Pixel(400, 240));

            node.Position = new Vector3(10, 0, 0);
            m_Engine.Frames(1);
            // Moved to x 10, the triangle spans 9 to 11 and no longer covers the origin.
            Assert.Equal(Color.Black, m_Engine.Pixel(400, 240));
        }

        [Fact]
        public void ABoxNodeHasItsSizeAndIsTurnedScaledAndPlacedByItsProperties()
        {
            BoxNode box = GraphicsManager.Manager.CreateBoxNode(4, 1, 1);
            SceneLookingAt(box);
            // 45 degrees of view over 480 pixels: x 600 looks 1.55 units right of the box's front
            // face, y 140 0.78 units above it; a 2-unit cube would cover the second, not the first.
            Assert.NotEqual(Color.Black, m_Engine.Pixel(600, 240));
            Assert.Equal(Color.Black, m_Engine.Pixel(400, 140));

            box.Rotation = new Vector3(0, 0, MathHelper.PiOver2);
            m_Engine.Frames(1);
            Assert.Equal(Color.Black, m_Engine.Pixel(600, 240));
            Assert.NotEqual(Color.Black, m_Engine.Pixel(400, 140));

            box.Rotation = Vector3.Zero;
            box.Scale = new Vector3(0.5f);
            m_Engine.Frames(1);
            // At half scale the box spans x -1 to 1 with its front at z 0.25, 4.75 from the
            // camera; x 600 looks about 1.64 units right, past its edge.
            Assert.Equal(Color.Black, m_Engine.Pixel(600, 240));
            box.Position = new Vector3(3, 0, 0);
            m_Engine.Frames(1);
            Assert.Equal(Color.Black, m_Engine.Pixel(400, 240));
            // Centred at x 3 the box spans 2 to 4; 365 pixels right at 4.75 units away is about
            // 2.99 units, inside it.
            Assert.NotEqual(Color.Black, m_Engine.Pixel(765, 240));
        }

        [Fact]
        public void TheRotationCameraKeepsItsAxesAtRightAnglesWhenTurnedAboutSeveral()
        {
            var camera = new Camera();
            camera.SetRotation(MathHelper.PiOver2, -MathHelper.PiOver4, 0.3f);
            camera.ConstructViewMatrix(ViewMatrixCalculation.ROTATION);
            Matrix view = camera.GetViewMatrix();
            // The first three columns of the view matrix hold the camera's axes; the sign of the
            // third doesn't change the dot products.
            var right = new Vector3(view.M11, view.M21, view.M31);
            var up = new Vector3(view.M12, view.M22, view.M32);
            var look = new Vector3(view.M13, view.M23, view.M33);
            Assert.Equal(0f, Vector3.Dot(right, up), 5);
            Assert.Equal(0f, Vector3.Dot(right, look), 5);
            Assert.Equal(0f, Vector3.Dot(up, look), 5);
        }

        [Fact]
        public void TheWorldStepsItsSpaceTwiceAnUpdate()
        {
            var world = new Phys._3D.World(new Scene());
            world.Update(33);
            // The field is looked up by name: if it is renamed, GetField returns null and GetValue
            // throws.
            var space = (BEPUphysics.Space)typeof(Phys._3D.World).GetField("m_PhysicsWorld", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(world);
            Assert.Equal(2, space.Updates);
        }
    }
}

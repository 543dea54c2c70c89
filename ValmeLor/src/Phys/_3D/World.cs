using ValmeLor.Gfx;
using BEPUphysics;
using Microsoft.Xna.Framework;

/// <summary>
///   Class describing a physics world in 3D  - used for representing physics properties of object in world
/// </summary>
namespace ValmeLor.Phys._3D
{
    /// <summary>
    ///   Class describing a physics world in 3D  - used for representing physics properties of object in world
    /// </summary>
    public class World
    {
        public static float Gravity = 0; // Global for world
        protected Space m_PhysicsWorld;
        protected Scene m_SceneGraph;

        /// <summary>
        /// Method to construct a 3D physics world  
        /// </summary>
        public World(Scene scene)
        {
            m_SceneGraph = scene;
            m_PhysicsWorld = new Space();
            // Gravity is read only here, so changing the static field affects worlds created
            // afterwards, not existing ones.
            m_PhysicsWorld.ForceUpdater.Gravity = new Vector3(0, Gravity, 0);
            m_PhysicsWorld.Solver.IterationLimit = 60;
            // A fixed step of 1/400 s with up to 60 solver iterations per step.
            m_PhysicsWorld.TimeStepSettings.TimeStepDuration = 1f/400f;
        }

        /// <summary>
        ///   Method called when registered with scene graph  
        /// </summary>
        public void OnRegistered()
        {
        }

        /// <summary>
        ///   Method called when registered with scene graph  
        /// </summary>
        public void OnUnRegistered()
        {
        }

        /// <summary>
        /// Method to update the physics world over the change in time
        /// </summary>
        public void Update(int dTime)
        {
            // The space is updated twice per call, each time with the same dTime.
            for (int i = 0; i < 2; i++)
                m_PhysicsWorld.Update(dTime);
        }
    }
}

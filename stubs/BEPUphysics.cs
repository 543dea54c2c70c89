// Stand-in for the BEPUphysics 3D physics engine: the project never adds a body to its space, so the
// space holds its settings and counts its updates.
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    public class Space
    {
        public readonly ForceUpdaterSettings ForceUpdater = new ForceUpdaterSettings();
        public readonly SolverSettings Solver = new SolverSettings();
        public readonly TimeStepSettingsData TimeStepSettings = new TimeStepSettingsData();

        public int Updates { get; private set; }

        public void Update(float dt) { Updates++; }

        public class ForceUpdaterSettings { public Vector3 Gravity; }

        public class SolverSettings { public int IterationLimit; }

        public class TimeStepSettingsData { public float TimeStepDuration; }
    }
}

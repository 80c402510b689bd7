/*
 * Holds the colliders and advances each one by a single step, in list order, whenever Step runs.
 */
using System.Collections.Generic;

namespace CircuitCracker.Scripts.Physics
{
    public class World
    {
        public const int UNIT = 1024;
        public const int FPS = 60;
        private List<Collider> objects = new List<Collider>();

        private void Step()
        {
            foreach (Collider collider in objects)
                collider.Step();
        }
    }
}

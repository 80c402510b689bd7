/*
 * A single LaserHit hook for objects that react to laser hits.
 */
namespace CircuitCracker.LevelObjects
{
    interface ILaserhitable
    {
        void LaserHit();
    }
}

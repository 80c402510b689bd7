/*
 * Spike calls Damage on the body tags that implement this contract.
 */
namespace CircuitCracker.LevelObjects
{
    interface IDamageable
    {
        void Damage();
    }
}

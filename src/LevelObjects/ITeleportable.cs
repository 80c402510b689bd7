/*
 * Teleporter calls TeleportRemove on a picked-up object and TeleportAdd on its duplicate.
 */
namespace CircuitCracker.LevelObjects
{
    interface ITeleportable
    {
        void TeleportAdd();
        void TeleportRemove();
    }
}

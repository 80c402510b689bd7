/*
 * Effect names that level objects pass to AudioManager.PlayEffect.
 */
namespace CircuitCracker
{
    public enum SoundEffects
    {
        plate, doorOpen, doorClose, playerDeath, crateDestroy, teleporter, winCheer, conveyor, laser, laserStart, sensor, piston, spike, reset, message
    }
}

/*
 * Gives a level object a single OnClick hook for reacting to clicks.
 */
namespace CircuitCracker.LevelObjects
{
    interface IClickable
    {
        void OnClick();
    }
}

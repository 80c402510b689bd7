/*
 * Lets an object react when the mouse pointer enters or leaves it.
 */
namespace CircuitCracker.LevelObjects
{
    interface IHoverable
    {
        void OnMouseEnter();
        void OnMouseExit();
    }
}

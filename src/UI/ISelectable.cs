/*
 * Pointer and selection callbacks implemented by interactive UI elements.
 */
namespace CircuitCracker.UI
{
    interface ISelectable
    {
        void PointerEnter();
        void PointerExit();
        void PointerDown();
        void PointerUp();
        void Drag();
        void Select();
    }
}

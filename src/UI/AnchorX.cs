/*
 * Horizontal anchoring options, including stretch across the parent width.
 */
namespace CircuitCracker.UI
{
    public enum AnchorX
    {
        Left, Center, Right, Stretch
    }
}

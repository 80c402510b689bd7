/*
 * Vertical anchoring options, including stretch across the parent height.
 */
namespace CircuitCracker.UI
{
    public enum AnchorY
    {
        Top, Center, Bottom, Stretch
    }
}

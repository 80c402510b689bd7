/*
 * Editing modes: placing wires, gates, walls or level objects.
 */
namespace CircuitCracker
{
    enum Mode
    {
        Wire,
        Gate,
        Wall,
        Object
    }
}

/*
 * Logic gate kinds, with None meaning no gate on a wire.
 */
namespace CircuitCracker
{
    enum Gate
    {
        None,
        Not,
        And,
        Or,
        Xor,
        Toggle
    }
}

/*
 * Shader effect choices backed by int, with None at 0.
 */
namespace CircuitCracker
{
    enum Shader : int
    {
        None, Invert, Dissolve, Materialize, Teleport, Ants, Curve, CircleSegment
    }
}

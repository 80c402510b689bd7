/*
 * A Flags enum, so buttons combine bitwise; Left | Right is 5.
 */
using System;

namespace CircuitCracker
{
    [Flags]
    public enum MouseButton
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4
    }
}

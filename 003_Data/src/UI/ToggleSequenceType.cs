/*
 * Bit flags: Open and Close combine into 3, and None is zero.
 */
using System;

namespace UI
{
    [Flags]
    public enum ToggleSequenceType
    {
        None = 0, 
        Open = 1, 
        Close = 2
    }
}

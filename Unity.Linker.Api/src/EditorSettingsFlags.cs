/*
 * Bit flags for LinkRequest.EditorSettingsFlag, which can combine them: both together give 2 | 4 =
 * 6.
 */
using System;

namespace Unity.Linker.Api
{
    [Flags]
    public enum EditorSettingsFlags
    {
        None = 0,
        AllowDebugging = 1 << 1,
        Development = 1 << 2
    }
}

/*
 * Fixed integer keys 0 to 5 and 14 naming audio subsystems, exposed as static readonly fields.
 */
using UnityEngine;

public static class AudioHash {
    public static readonly int SETTINGS = 0;
    public static readonly int OUTPUTS  = 1;
    public static readonly int MUSIC    = 2;
    public static readonly int POOL     = 3;
    public static readonly int STATE_CONTROL = 4;

    public static readonly int ABILITY_CAST  = 5;

    public static readonly int AMBIENCE = 14;
}

/*
 * Serializable settings read by MusicSystem: a fade curve, output volume bounds and the music
 * mixer's ceiling.
 */
using UnityEngine;

[System.Serializable]
public class MusicSystemSettings
{
    public AnimationCurve fadeCurve;
    public float minVolume;
    public float maxVolume = 0.6f;
    public float mixerMax;
}

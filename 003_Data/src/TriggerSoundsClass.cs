/*
 * Serializable sound settings: five SoundEvents for each animated module, and a SoundEvent that
 * pairs a sound with an enabled flag.
 */
using System;
using UnityEngine;

[Serializable]
public class CallbackSoundEvents
{
	public SoundEvent onPlaybackStarted;
	public SoundEvent onFirst;
	public SoundEvent movementRotationStarted;
	public SoundEvent onReached;
	public SoundEvent onEnded;
}

[Serializable]
public class SoundEvent
{
    public SoundData sound;
    public bool soundEnabled;
    /// <summary>
    /// Unity does not serialize auto-properties, so this value is not saved with the object.
    /// </summary>
    public string soundRequest { get; set; }
}

/*
 * Plays gladiator sounds at a world position through Sound.LimitedRetrigger with a 0.05 window.
 * All general sounds share one timestamp, and footsteps use their own.
 */
using System;
using UnityEngine;

[Serializable]
public class GladiatorSounds
{
    float _lastPlayed;
    float _lastPlayedFootstep;
    private readonly float _thresh = 0.05f;
    
    public SoundData swingAttack;
    public SoundData damage;
    public SoundData taunt;
    public SoundData smash;
    public SoundData jump;
    public SoundData bigSlam;
    public SoundData shoot;
    public SoundData struggle;
    public SoundData hitWall;
    public SoundData walk;
    public SoundData run;

    public void Play(SoundData sound, Vector3 coords)
    {
        // Every sound passed here shares _lastPlayed, so different sounds requested close together
        // are limited as one stream.
        Sound.LimitedRetrigger(ref _lastPlayed, _thresh, () =>  Sound.PlaySound(sound, coords));

    }
    public void PlayFootstep(Vector3 coords)
    {
        Sound.LimitedRetrigger(ref _lastPlayedFootstep, _thresh, () => { Sound.PlaySound(walk,coords);});
    }
}

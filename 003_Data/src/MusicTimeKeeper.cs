/*
 * Tracks when the next music track is due, in unscaled seconds. One period is the clip length plus
 * a wait gap. Pausing and focus loss shift the deadline, so time spent away is not counted.
 */
using UnityEngine;

[System.Serializable]
public class MusicTimeKeeper
{
    [Tooltip("Time between Music")]
    [SerializeField] private float waitTime;
    
    private float _pauseTime;
    private float _musicTimeOnFocusLost;
    
    public float MusicPeriod { get; private set; }
    
    public float NextMusicTime { get; private set; }

    public void Initialise()
    {
        NextMusicTime = 0;
    }

    public void ResetTimeKeeper()
    {
        NextMusicTime = 0;
        MusicPeriod = 0;
    }

    /// <summary>
    /// Example: a 90 s clip with waitTime 10 gives a period of 100 s.
    /// </summary>
    public void SetMusicPeriod(AudioClip clip) => MusicPeriod = clip.length + waitTime;

    public void SetNextMusicTime() => NextMusicTime = Time.unscaledTime + MusicPeriod;

    public void GetPauseTime() => _pauseTime = Time.unscaledTime;

    /// <summary>
    /// Example: paused at 50 s and unpaused at 62 s, so 12 s are added to NextMusicTime.
    /// </summary>
    public void RecalculateNextMusicTime() => NextMusicTime += CalculateDownTime();

    private float CalculateDownTime() => Time.unscaledTime - _pauseTime;

    /// <summary>
    /// Stores the time left until the next track and adds it back to the current time on return, so
    /// 30 s left at focus loss stays 30 s left afterwards.
    /// </summary>
    public void GetTimeOnFocusLost() => _musicTimeOnFocusLost = NextMusicTime - Time.unscaledTime;
    public void MusicTimeOnFocusReturned() => NextMusicTime = _musicTimeOnFocusLost + Time.unscaledTime;
}

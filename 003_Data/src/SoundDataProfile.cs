/*
 * A SoundData asset pairs a clip list with AudioSourceData playback settings. It hands out clips
 * either randomly, without repeating the last one, or in order, and both ways share LastIndex.
 * AudioSourceData holds output, volume, pitch and distance settings and works out a randomized
 * pitch.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundData", menuName = "Sound/SoundData", order = 1)]
public class SoundData : ScriptableObject
{
    public AudioSourceData sourceData;
    public List<AudioClip> _clips = new();
    
    public List<AudioClip> Clips => _clips;
    public int LastIndex { get; set; }
    
    public AudioClip RandomClip()
    {
        // A single clip is returned directly, leaving LastIndex unchanged.
        if (_clips.Count == 1) return _clips[0];

        var indexes = new List<int>();
        for (var i = 0; i < _clips.Count; i++)
        {
            if (i != LastIndex) indexes.Add(i);
        }
        
        // Excludes the last index: with 3 clips and LastIndex 1, the choice is between 0 and 2.
        LastIndex = indexes[Random.Range(0, indexes.Count)];
        return _clips[LastIndex];
    }

    public AudioClip Next()
    {
        // Cycles through the list in order: with 3 clips and LastIndex 2, the next index is 0.
        LastIndex = (LastIndex + 1) % _clips.Count;
        return _clips[LastIndex];
    }
}

[System.Serializable]
public class AudioSourceData
{
    public UnityEngine.Audio.AudioMixerGroup output;
    [Range(0,1)] public float volume = 1;
    [Range(0,3)] public float pitch = 1;
    public float pitchRange;
    
    [Space]
    public float minDistance = 1f;
    public float maxDistance = 15f;

    public float SetPitch()
    {
        if (pitchRange == 0) return pitch;
        // Example: pitch 1 with pitchRange 0.2 gives a value between 1 and 1.2.
        return Random.Range(pitch, pitch + pitchRange);
    }
}

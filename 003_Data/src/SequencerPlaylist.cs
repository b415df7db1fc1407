/*
 * Data used by MusicSequencer: a tempo, three layered clips each with a volume, and mixer
 * overrides that map a controller value through a curve onto a parameter range.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "Playlist", menuName = "Sound/Sequencer/SequencerPlaylist", order = 1)]
public class SequnecerPlaylist : ScriptableObject
{
    public float bpm;
    public FilterModData[] mixerOverrides;

    public SequencerData Main;
    public SequencerData Layer1;
    public SequencerData Layer2;
}

[System.Serializable]
public class SequencerData
{
    public AudioClip Clip;
    public float Volume;
}

[System.Serializable]
public class FilterModData
{
    public string mixerParam;
    public AnimationCurve fade = Curves.CreateSmoothCurve(1);
    public float minValue = 630f;
    public float maxValue = 16800f;

    /// <summary>
    /// Assign a Float to a AudioSourceMixer Parameter
    /// </summary>
    public void RideParameter(AudioMixer mixer, float controller)
    {
        // The controller is evaluated on the curve, and the result picks a point between minValue
        // and maxValue. If the curve returns 0.5, the defaults give 630 + 0.5 × 16170 = 8715.
        mixer.SetFloat(mixerParam, Mathf.Lerp(minValue, maxValue, fade.Evaluate(controller)));
    }
}

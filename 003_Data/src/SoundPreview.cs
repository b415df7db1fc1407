/*
 * Editor-side AudioSource holder. It names and tags itself on validation, resets its source to
 * neutral settings, and deactivates its GameObject in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundPreview : MonoBehaviour
{
    public AudioSource source;

    private bool validated = false;

    private void Awake()
    {
        ClearSource();
        gameObject.SetActive(false);
    }

    private void OnValidate()
    {
        if(validated)
            return;
        
        TryGetComponent(out source);
        name = "SoundPreview [Editor]";
        // The EditorOnly tag makes Unity strip this object from player builds.
        gameObject.tag = "EditorOnly";        
        
        source.playOnAwake = false;
        validated = true;
    }

    private void Reset()
    {
        source = GetComponent<AudioSource>();
        ClearSource();
    }

    private void ClearSource()
    {
        source.clip = null;
        source.outputAudioMixerGroup = null;
        source.volume = 1;
        source.pitch = 1;
    }
}

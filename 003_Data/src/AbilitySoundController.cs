/*
 * Per-player audio source for the ability cast sound. It also wires animator events so that
 * slashes and tool swings play sounds. Initialize registers with the caster, which calls Setup
 * back with a clip and an index. After that, AddListeners may bind animation events, and
 * RemoveListeners and Disconnect undo both steps.
 */
using UnityEngine;
using UnityEngine.Pool;
public class AbilitySoundController : MonoBehaviour
{
    public int CastIndex { get; set; }
    [SerializeField] private AudioSource source;
    private AbilitySoundCaster _castMaster;
    /// <summary>
    /// Keeps AddListeners and RemoveListeners from running twice in a row.
    /// </summary>
    private bool _eventsReady = false;

    public void Setup(SoundData sound, int getIndex, AbilitySoundCaster getCaster)
    {
        _castMaster = getCaster;
        CastIndex = getIndex;
        // getIndex must be a valid index into sound.Clips.
        source.clip = sound.Clips[getIndex];

        source.outputAudioMixerGroup = sound.sourceData.output;
        source.volume = sound.sourceData.volume;
    }

    public void Initialize()
    {
        SoundManager.I.AbilityCast.AddCastControl(this);
    }

    public void Disconnect()
    {
        // The manager may already be destroyed, for example during shutdown, so the Unity null
        // check guards the call.
        if (SoundManager.I)
        {
            SoundManager.I.AbilityCast.RemoveCasterControl(this);
        }
    }

    public void Engage()
    {
        source.Play();
    }

    public void Mute(bool focus)
    {
        source.mute = !focus;
    }

    public void Disengage()
    {
        source.Stop();
    }

    public void AddListeners(AnimatorEventHandler eventHandler)
    {
        if (_eventsReady == true)
        {
            return;
        }

        // The lambdas read _castMaster when the event fires.
        eventHandler.AddCustomEvent("PlayerSlashA", delegate ()
        {
            _castMaster.Sword(0);
        });

        eventHandler.AddCustomEvent("PlayerSlashB", delegate ()
        {
            _castMaster.Sword(1);
        });

        eventHandler.AddCustomEvent("PlayerSlashC", delegate ()
        {
            _castMaster.Sword(2);
        });

        // This method group binds _castMaster right away, so Setup must have run before this call.
        eventHandler.AddCustomEvent("PlayerSwingTool", _castMaster.Tool);

        _eventsReady = true;
    }

    public void RemoveListeners(AnimatorEventHandler eventHandler)
    {
        if (_eventsReady == false)
        {
            return;
        }

        // Listeners are removed by event name only.
        eventHandler.RemoveCustomEvent("PlayerSlashA");
        eventHandler.RemoveCustomEvent("PlayerSlashB");
        eventHandler.RemoveCustomEvent("PlayerSlashC");
        eventHandler.RemoveCustomEvent("PlayerSwingTool");

        _eventsReady = false;
    }
}

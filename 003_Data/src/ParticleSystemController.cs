/*
 * Plays a particle effect with its sound according to a play mode. Loop mode simply plays whenever
 * the object is enabled. When isProcess is set, Start takes the shared ProcessManager and caches
 * the wait between plays. ParticleCycle then repeats while the object is in audible range, started
 * by the start-game event, and PlayParticleBursts runs a fixed number of plays. _runProcess marks
 * an active run, and disabling or destroying the object kills it. The controller registers with
 * SoundManager on Awake and unregisters on destroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Rennotra.ProcessManagement;

public class ParticleSystemController : MonoBehaviour
{
    #region Enums
    public enum PlayMode
    {
        Bursts,
        Cycle,
        Loop,
        RapidBursts,
    }
    #endregion

    #region Variables & Fields
    [SerializeField] private float soundDelay = 1;
    [SerializeField] private bool isProcess = true;
    [SerializeField] private PlayMode playmode = PlayMode.Cycle;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private AudioSource particleAudio;
    [SerializeField] private ParticleSoundType sound;
    [SerializeField] private SoundData customSound;
    [SerializeField] private float range = 60;
    [SerializeField] private int repeats = 1;
    [SerializeField] private float burstsInterval = 0.01f;
    [SerializeField] private bool enableOnGameStart;
    /// <summary>
    /// Both coroutines run under this one handle, so KillParticleProcess stops whichever is
    /// running.
    /// </summary>
    private readonly ProcessHandle _particleCycleProcess = new ProcessHandle("ParticleSystemController/ParticleCycle");
    [Space]
    [SerializeField] private UnityEvent OnParticlePlay;
    /// <summary>
    /// True while a cycle, burst run or loop is active; ParticleCycle keeps looping only while it
    /// stays true, and OnUpdate only adjusts volume while it is true.
    /// </summary>
    private bool _runProcess;
    /// <summary>
    /// Assigned only in Start when isProcess is true; PlayParticleBursts and StartParticleCycle
    /// call it without a null check, so Start must have run first.
    /// </summary>
    private ProcessManager _processManager;
    #endregion

    #region Properties
    public AudioSource ParticleAudio { get { return particleAudio; } }
    public ParticleSoundType SoundType { get { return sound; } }
    #endregion

    #region Delays
    /// <summary>
    /// Out-of-range wait for ParticleCycle, so distance is rechecked every 2 seconds instead of
    /// every frame.
    /// </summary>
    private readonly WaitForSeconds idleDelay = new WaitForSeconds(2f);
    private WaitForSeconds durationDelay;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        SoundManager.I.AddParticleSystem(this);
    }

    private void OnEnable()
    {
        // Only Loop mode plays on enable; the other modes wait for a process to start them.
        if (playmode != PlayMode.Loop)
        {
            return;
        }

        LoopOnEnable();
    }

    private void OnDisable()
    {
        KillParticleProcess();
    }

    private void Start()
    {
        if (!isProcess)
        {
            return;
        }

        _processManager = AssetManager.I.ProcessManager;

        SetDurationDelay();

        if (!enableOnGameStart)
        {
            return;
        }

        // With enableOnGameStart, the cycle starts only when the start-game sequence finishes.
        EventManager.Events.StartGameSequenceFinished.AddListener(StartParticleCycle);
    }

    private void SetDurationDelay()
    {
        // Bursts mode waits burstsInterval between plays, and every other mode waits one full
        // particle duration. The wait is built once in Start, so later changes to playmode or
        // duration don't change it.
        durationDelay = new WaitForSeconds(playmode == PlayMode.Bursts ? burstsInterval : particles.main.duration);
    }

    private void OnDestroy()
    {
        if (SoundManager.I)
        {
            SoundManager.I.RemoveParticleSystem(this);
        }

        if (!isProcess)
        {
            return;
        }

        KillParticleProcess();

        if (!enableOnGameStart)
        {
            return;
        }

        EventManager.Events.StartGameSequenceFinished.RemoveListener(StartParticleCycle);
    }

    /// <summary>
    /// Public and called from outside; while a run is active it sets the volume from
    /// Sound.CoopAttenuate, using the source's maxDistance and this position.
    /// </summary>
    public void OnUpdate()
    {
        if (!_runProcess || !particleAudio)
        {
            return;
        }

        particleAudio.volume = Sound.CoopAttenuate(particleAudio.maxDistance, 1, transform.position);
    }
    #endregion

    #region Event Functions
    private void SetCustomSound()
    {
        // Only the Sound type uses customSound: it picks a random clip and plays it after
        // soundDelay.
        if (sound != ParticleSoundType.Sound || !particleAudio)
        {
            return;
        }

        particleAudio.clip = customSound.RandomClip();
        particleAudio.PlayDelayed(soundDelay);
    }

    private void PlayParticleSound()
    {
        // With no AudioSource, it falls back to a SoundManager trigger sound at this position.
        if (!particleAudio)
        {
            SoundManager.I.PlayTriggerSound(SoundManager.I.GetParticleSound(sound), transform.position);
            return;
        }

        // SetParticleSound decides whether to continue; its third argument is true only for the
        // None type.
        if (!SoundManager.I.SetParticleSound(particleAudio, sound, sound == ParticleSoundType.None))
        {
            return;
        }
        if (particleAudio.clip == null)
        {
            return;
        }

        particleAudio.PlayDelayed(soundDelay);
    }

    /// <summary>
    /// Any running process is killed first so the bursts start fresh; the completion callback
    /// clears _runProcess once all repeats finish.
    /// </summary>
    public void PlayParticleBursts()
    {
        if (_runProcess)
        {
            KillParticleProcess();
        }

        _runProcess = true;

        _processManager.Run(_particleCycleProcess, ParticleBursts(), () =>
        {
            _runProcess = false;
        });
    }

    /// <summary>
    /// Loop mode bypasses the ProcessManager: it just plays the particles and sets _runProcess so
    /// OnUpdate keeps the volume attenuated.
    /// </summary>
    public void LoopOnEnable()
    {
        SetCustomSound();
        particles.Play();
        _runProcess = true;
    }

    /// <summary>
    /// Runs repeats times whether or not it is in range, e.g. repeats 3 in Bursts mode with
    /// interval 0.01 gives three plays 0.01 s apart; out-of-range iterations still wait and count.
    /// </summary>
    private IEnumerator ParticleBursts()
    {
        for (int i = 0; i < repeats; i++)
        {
            if (Sound.InAudibleRange(transform.position, range))
            {
                ExecuteOnParticlePlay();
            }
            yield return durationDelay;
        }
    }

    private IEnumerator ParticleCycle()
    {
        while (_runProcess)
        {
            if (Sound.InAudibleRange(transform.position, range))
            {
                ExecuteOnParticlePlay();
                yield return durationDelay;
            }
            else
            {
				yield return idleDelay;
            }
        }
    }

    private void ExecuteOnParticlePlay()
    {
        particles.Play();
        PlayParticleSound();
        OnParticlePlay?.Invoke();
    }

    /// <summary>
    /// Ignores the call while a run is active so the event can't start a second cycle.
    /// </summary>
    private void StartParticleCycle()
    {
        if (_runProcess)
        {
            return;
        }

        _runProcess = true;
		_processManager.Run(_particleCycleProcess, ParticleCycle());
    }

    private void OnProcessEnded()
    {
        _runProcess = false;
        Debug.LogError("Ended");
    }

    /// <summary>
    /// Passes the flag straight through: true mutes the source.
    /// </summary>
    public void Mute(bool focus)
    {
        if (!particleAudio)
        {
            return;
        }

        particleAudio.mute = focus;
    }

    /// <summary>
    /// The null check covers controllers whose Start never assigned the manager, such as isProcess
    /// false or an object disabled before Start.
    /// </summary>
    private void KillParticleProcess()
    {
        if (_processManager != null)
        {
            _processManager.Kill(_particleCycleProcess);
        }

        _runProcess = false;
    }
    #endregion
}

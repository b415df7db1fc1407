/*
 * Plays a motor sound either as ticks or as a rate-limited engine sound. Tick mode plays once for
 * every retrigger + 1 calls, and engine mode plays at most once per limiter cooldown. OnStart sets
 * the reference value and fills zero settings with defaults. EnableSound turns rotation on when a
 * compared value rises past that reference, and Update then ticks every frame while manualEnable
 * is set.
 */
using UnityEngine;

public class MotorSound : MonoBehaviour
{
    public enum MotorTargetAxis {X,Y,Z};
    public enum MotorDriver {Position, Rotation};
    public enum MotorSoundType {Tick, Engine};
    public Transform target;
    
    public MotorSoundType type;
    public MotorTargetAxis axis;
    public MotorDriver driver;
    
    public SoundEvent sound;
    /// <summary>
    /// Static, so this threshold is shared by every MotorSound; a compared value must exceed the
    /// reference by more than 0.4 to count.
    /// </summary>
    public static float maths = 0.4f;
    
    public int retrigger;
    public CooldownTimer limiter;

    private int tickSeperator;
    private bool isRotating;
    private float referenceValue;
    [Tooltip("Enable / Disable with Events")]
    public bool manualEnable;
    
    public void OnStart(float getRef)
    {
        referenceValue = getRef;
        
        // Zero inspector values fall back to a 5 second cooldown and a retrigger of 3.
        if (limiter.cooldownTime == 0) limiter.cooldownTime = 5f;
        if (retrigger == 0) retrigger = 3;
    }

    private void Update()
    {
        // Update ticks whatever the sound type is, but only when manualEnable is set and
        // EnableSound or PlaybackCondition has marked the motor as rotating.
        if (!manualEnable) return;
        if (isRotating) PlayMotorTick();
    }

    public void PlaybackCondition(bool isPlaying)
    {
        isRotating = isPlaying;
    }
    
    public void Play() => PlayMotorSound(type);

    public bool EnableSound(float compare)
    {
        // Example: with reference 10, a compare of 10.5 beats 10.4, so it returns true and the
        // reference moves to 10.5; a compare of 10.3 returns false and leaves the reference at 10.
        if (compare > referenceValue + maths)
        {
            referenceValue = compare;
            return isRotating = true;
        }

        return isRotating = false;
    }

    #region Private Events

    private void PlayMotorSound(MotorSoundType type)
    {
        switch (type)
        {
            case MotorSoundType.Tick:
                PlayMotorTick();
                break;
            
            case MotorSoundType.Engine:
                PlayMotorEngine();
                break;
        }
    }

    private void PlayMotorTick()
    {
        tickSeperator++;
        
        // With retrigger 3 the counter runs 1, 2, 3, 4, and the sound plays on the fourth call
        // before the counter resets, so one tick plays per four calls.
        if (tickSeperator > retrigger)
        {
            tickSeperator = 0;
            Sound.PlaySound(sound.sound);
        }
    }

    private void PlayMotorEngine()
    {
        // Plays only after referenceTime has passed and then pushes it cooldownTime ahead, so with
        // a 5 second cooldown the sound plays at most once every 5 seconds.
        if (Time.time > limiter.referenceTime)
        {
            Sound.PlaySound(sound.sound);
            limiter.referenceTime = Time.time + limiter.cooldownTime;
        }
    }
    
    #endregion

    public void DriverSelect()
    {
    }
}

/*
 * Asset that groups a construction's build, unlock, action, death and two special sounds as
 * SoundData references.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Construction", menuName = "Sound/SoundDataSet", order = 2)]
public class SoundDataSet : ScriptableObject
{
    [Header("Sounds")]
    public SoundData buildSound;
    public SoundData unlockSound;
    public SoundData actionSound;
    public SoundData deathSound;
    public SoundData specialSound;
    public SoundData specialSoundAlt;
}

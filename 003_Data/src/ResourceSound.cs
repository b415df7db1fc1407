/*
 * Asset that holds a resource's break, last-break, gib and gib-stack sounds, plus a settable Load
 * flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Resource", menuName = "Sound/ResourceSound", order = 0)]
public class ResourceSound : ScriptableObject
{
    public SoundData breakSound;
    public SoundData lastBreakSound;
    public SoundData gibSound;
    public SoundData gibStackSound;
    public bool Load { get; set; }
}

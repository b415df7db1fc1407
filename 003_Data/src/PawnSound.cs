/*
 * Asset that holds a pawn's footstep, hurt, death, attack and particle-attack sounds as SoundData
 * references.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PawnSound", menuName = "Sound/PawnSound", order = 3)]
public class PawnSound : ScriptableObject
{
    public SoundData footsteps;
    public SoundData hurt;
    public SoundData death;
    public SoundData attack;
    public SoundData particleAttack;

}

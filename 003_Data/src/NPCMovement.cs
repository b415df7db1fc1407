/*
 * Adds nothing to PawnMovement; NPC casts its movement component to this type.
 */
using System;

[Serializable]
public class NPCMovement : PawnMovement
{ }

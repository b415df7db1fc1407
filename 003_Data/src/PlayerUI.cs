/*
 * Player-specific subtype that adds nothing to PawnUI's health bar behaviour.
 */
using UnityEngine;

public class PlayerUI : PawnUI
{
}

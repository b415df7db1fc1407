/*
 * Serializable cooldown length, 0.2 by default, plus a reference time that is hidden from the
 * inspector and used at runtime.
 */
using System;
using UnityEngine;

[Serializable]
public class CooldownTimer
{
    public float cooldownTime = 0.2f;
    [HideInInspector] public float referenceTime;

    public CooldownTimer(float cooldownTime)
    {
        this.cooldownTime = cooldownTime;
    }
}

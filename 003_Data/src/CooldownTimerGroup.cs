/*
 * Named cooldown timers for ticket throws, gib collection, gib stacks and puzzle elements.
 */
using System;

[Serializable]
public class CooldownTimerGroup
{
    public CooldownTimer ticketThrow;

    public CooldownTimer gibCollected;
    public CooldownTimer gibStackCollected;

    public CooldownTimer puzzleElementTime;
}

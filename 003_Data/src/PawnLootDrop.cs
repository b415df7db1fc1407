using System;
using UnityEngine;

/// <summary>
/// One product an NPC drops on death and how many of it; the amount is picked from the range when
/// the drop happens.
/// </summary>
[Serializable]
public class PawnLootDrop
{
    [SerializeField] private string productKey;
    [SerializeField] private RangeF amountRange = new RangeF(1f, 1f);

    public string ProductKey => productKey;
    public RangeF AmountRange => amountRange;

    public PawnLootDrop()
    {
    }

    public PawnLootDrop(string productKey, RangeF amountRange)
    {
        this.productKey = productKey;
        this.amountRange = amountRange;
    }
}

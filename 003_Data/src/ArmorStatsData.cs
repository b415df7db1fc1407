/*
 * Serializable value holding one health buff, set by the constructor and read-only afterwards.
 */
using UnityEngine;

[System.Serializable]
public struct ArmorStatsData
{
    [SerializeField] private float hb;

    public float HealthBuff => this.hb;

    public ArmorStatsData(float healthBuff)
    {
        this.hb = healthBuff;
    }
}

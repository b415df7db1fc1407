/*
 * Serializable data holders. RemotePickups wraps an array of ResourcePickupData entries, and each
 * entry exposes its serialized fields through read-only properties; Pickup.SetRemotes reads
 * Amount.
 */
using System;
using UnityEngine;

[Serializable]
public class RemotePickups
{
    [SerializeField]
    private ResourcePickupData[] p;

    public ResourcePickupData[] Pickups => p;

}

[Serializable]
public class ResourcePickupData
{
    [SerializeField]
    private string l;
    [SerializeField]
    private int i;
    [SerializeField]
    private int a;
    [SerializeField]
    private bool r;
    [SerializeField]
    private int c;
    [SerializeField]
    private float t;


    public string LevelKey => l;
    public int PickupIndex => i;
    public int Amount => a;
	public bool Repeat => r;
    public float Timer => t;
    public int RepeatCount => c;
}

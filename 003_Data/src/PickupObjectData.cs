/*
 * Serializable record of a pickup's item and amount, in which each constructor fills exactly one
 * of the resource, tool or armor fields and leaves the other two at their defaults.
 */
using System.Collections.Generic;

[System.Serializable]
public class PickupObjectData
{
	public int pickupAmount;

	public ResourceData resourceData;

	public ToolData toolData;

	public ArmorData armorData;

	public PickupObjectData(ResourceData resourceData, List<PickupObject> pickupObjects, int pickupAmount)
	{
		this.resourceData = resourceData;
		this.pickupAmount = pickupAmount;
	}

	public PickupObjectData(ToolData toolData, List<PickupObject> pickupObjects, int pickupAmount)
	{
		this.toolData = toolData;
		this.pickupAmount = pickupAmount;
	}

	public PickupObjectData(ArmorData armorData, List<PickupObject> pickupObjects, int pickupAmount)
	{
		this.armorData = armorData;
		this.pickupAmount = pickupAmount;
	}
}

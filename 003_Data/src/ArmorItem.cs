/*
 * Inventory panel entry for one armor type: between Awake and OnDestroy it calls Refresh whenever
 * that type's refresh event fires, and its overrides read ownership, sprite and level from
 * PlayerInventory.
 */
using UnityEngine;
using UnityEngine.Events;

public class ArmorItem : InventoryPanelItem
{
	[Space]
	[SerializeField] private ArmorType armorType;
	public ArmorType ArmorType => armorType;

	private void OnDestroy()
	{
		EventManager.Events.RefreshArmors[(int) ArmorType].RemoveListener(GamePlayScreenRefreshArmors);
	}

	protected void Awake()
	{
		EventManager.Events.RefreshArmors[(int) ArmorType].AddListener(GamePlayScreenRefreshArmors);
	}

	protected override bool InsideInventory()
	{
		return PlayerInventory.Armors.ContainsKey(ArmorType);
	}

	protected override void GetItemSprite(System.Action<Sprite> callBack)
	{
		// The dictionary indexer throws if the type is missing, so this method and GetItemLevel
		// only work for armor that InsideInventory reports as owned.
		AssetManager.LoadAsset(PlayerInventory.Armors[ArmorType].ArmorData.SpriteReference, callBack);
	}

	protected override int GetItemLevel()
	{
		return PlayerInventory.Armors[ArmorType].ArmorData.Level;
	}

	#region Event Functions

	private void GamePlayScreenRefreshArmors()
	{
		Refresh();
	}

	#endregion
}

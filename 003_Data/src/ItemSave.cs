/*
 * Stores the player's unlocked and equipped tools and armors as serialized lists, each mirrored by
 * a dictionary keyed by item key that answers the IsUnlocked/IsEquipped checks. Initialize
 * rebuilds those dictionaries from the loaded lists and runs two synchronize passes. Each pass
 * loads item data through AssetManager, finds the highest level per type and reconciles it with
 * the refinery tiers held in SaveManager.I.Game, unlocking and equipping an item when the stored
 * tier is ahead. Unlock and Equip methods change a list and its dictionary together; for tools,
 * the tier, equip, spawn and save steps run inside the asset-load callback. GetValidItemKey
 * translates legacy item keys to current ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Only the private SerializeField fields hold data that gets serialized; the public properties
/// forward to them, so both names refer to the same list.
/// </summary>
[Serializable]
public class ItemSave : SaveBase
{
	public static string Version { get { return "1.0.0"; } }
	/// <summary>
	/// Computed again on each access from SaveManager.I, so it follows the active slot; with a
	/// RemoteDirectory of "R" and a SaveSlotIndex of 2 the result is "R/2".
	/// </summary>
	public static string FileDirectory { get { return string.Format("{0}/{1}", SaveManager.I.RemoteDirectory, SaveManager.I.Settings.SaveSlotIndex); } }
	public static string FileName { get { return "ItemSaveData"; } }

	/// <summary>
	/// Setting one of these properties swaps the list without touching the matching cache
	/// dictionary, so IsToolUnlocked and the similar checks keep answering from the old contents
	/// until Initialize rebuilds the caches.
	/// </summary>
	public List<ToolSaveData> UnlockedTools { get { return t; } set { t = value; } }
	public List<ToolSaveData> EquippedTools { get { return y; } set { y = value; } }
	public List<ArmorSaveData> UnlockedArmors { get { return a; } set { a = value; } }
	public List<ArmorSaveData> EquippedArmors { get { return s; } set { s = value; } }
	public ToolType LastEquippedToolType { get { return lT; } set { lT = value; } }

	/// <summary>
	/// The initializers give a fresh save empty lists, and the default last-equipped tool type is
	/// Axe.
	/// </summary>
	[SerializeField] private List<ToolSaveData> t = new List<ToolSaveData>();
	[SerializeField] private List<ToolSaveData> y = new List<ToolSaveData>();
	[SerializeField] private List<ArmorSaveData> a = new List<ArmorSaveData>();
	[SerializeField] private List<ArmorSaveData> s = new List<ArmorSaveData>();
	[SerializeField] private ToolType lT = ToolType.Axe;

	/// <summary>
	/// These dictionaries have no SerializeField, so they are not saved and start empty; Initialize
	/// fills them. Each value is the same object held in the matching list, keyed by that object's
	/// Key.
	/// </summary>
	private Dictionary<string, ToolSaveData> unlockedToolsCache = new Dictionary<string, ToolSaveData>();
	private Dictionary<string, ToolSaveData> equippedToolsCache = new Dictionary<string, ToolSaveData>();
	private Dictionary<string, ArmorSaveData> unlockedArmorsCache = new Dictionary<string, ArmorSaveData>();
	private Dictionary<string, ArmorSaveData> equippedArmorsCache = new Dictionary<string, ArmorSaveData>();

	public ItemSave()
	{
	}

	public ItemSave(bool instance) : base(instance)
	{
	}

	/// <summary>
	/// The lists are assigned by reference, so this copy and the source share the same list
	/// objects. The caches are not copied and stay empty until Initialize runs on the copy.
	/// </summary>
	public ItemSave(ItemSave save) : base(save)
	{
		UnlockedTools = save.UnlockedTools;
		EquippedTools = save.EquippedTools;
		UnlockedArmors = save.UnlockedArmors;
		EquippedArmors = save.EquippedArmors;
		LastEquippedToolType = save.LastEquippedToolType;
	}

	public override void CheckBackwardsCompatibility(string data = null)
	{
	}

	/// <summary>
	/// Runs after the base class loads the data. The armor caches must be filled before
	/// SynchronizeArmors, because that pass reads equippedArmorsCache to decide which armors to
	/// load.
	/// </summary>
	public override void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
	{
		base.Initialize(saveManager, fileInfo, data);
		// Runs before the tool caches below are rebuilt. Anything it changes in the lists by that
		// point is picked up when the caches are rebuilt from the lists afterwards.
		SynchronizeTools();

		unlockedArmorsCache = new Dictionary<string, ArmorSaveData>();
		// Dictionary.Add throws ArgumentException when the saved list holds the same Key twice, so
		// the lists must not contain duplicate keys.
		for (int i = UnlockedArmors.Count - 1; i >= 0; i--)
		{
			ArmorSaveData armor = UnlockedArmors[i];
			unlockedArmorsCache.Add(armor.Key, armor);
		}

		equippedArmorsCache = new Dictionary<string, ArmorSaveData>();
		for (int i = EquippedArmors.Count - 1; i >= 0; i--)
		{
			ArmorSaveData armor = EquippedArmors[i];
			equippedArmorsCache.Add(armor.Key, armor);
		}
		// Placed after both armor caches are filled so the highest-armor lookup sees every
		// equipped entry.
		SynchronizeArmors();

		// The tool caches are rebuilt from whatever UnlockedTools and EquippedTools hold at this
		// point, replacing any dictionary that SynchronizeTools touched.
		unlockedToolsCache = new Dictionary<string, ToolSaveData>();
		for (int i = UnlockedTools.Count - 1; i >= 0; i--)
		{
			ToolSaveData tool = UnlockedTools[i];
			unlockedToolsCache.Add(tool.Key, tool);
		}

		equippedToolsCache = new Dictionary<string, ToolSaveData>();
		for (int i = EquippedTools.Count - 1; i >= 0; i--)
		{
			ToolSaveData tool = EquippedTools[i];
			equippedToolsCache.Add(tool.Key, tool);
		}
	}

	#region Tools

	/// <summary>
	/// Scans from the end, so matches come back in reverse list order. When the IsNullOrEmpty check
	/// finds no match, callers get null rather than an empty array.
	/// </summary>
	public ToolSaveData[] GetUnlockedTools(ToolType type)
	{
		List<ToolSaveData> tools = new List<ToolSaveData>();
		for (int i = UnlockedTools.Count - 1; i >= 0; i--)
		{
			ToolSaveData tool = UnlockedTools[i];
			if (tool.Type == type)
				tools.Add(tool);
		}

		if (!tools.IsNullOrEmpty())
			return tools.ToArray();

		return null;
	}

	/// <summary>
	/// async void: the caller gets no task and receives the result only through callBack. It passes
	/// null when no tool of the type is unlocked. Otherwise it starts one LoadToolData per unlocked
	/// key and collects each result, which can be null, into loadedTools.
	/// </summary>
	public async void GetToolHighestLevel(ToolType type, Action<ToolData> callBack)
	{
		ToolSaveData[] tools = GetUnlockedTools(type);
		if (tools.IsNullOrEmpty())
		{
			callBack.Invoke(null);
			return;
		}

		List<ToolData> loadedTools = new List<ToolData>();

		for (int i = 0; i < tools.Length; i++)
		{
			AssetManager.I.Assets.ToolRepository.LoadToolData(type, tools[i].Key, toolData =>
			{
				loadedTools.Add(toolData);
			});
		}

		// Yields until one result has arrived for every key, whether each callback runs straight
		// away or later. The loop only ends once every load has called back.
		while (loadedTools.Count != tools.Length)
		{
			await Task.Yield();
		}

		// Starts from the first loaded entry; a null start is replaced by the next entry. For
		// example, with levels 2, 5 and 3 and no LevelOverride, the pick moves 2 to 5 and keeps 5.
		// A pick whose LevelOverride is above 0 is replaced by the next entry whatever its level.
		ToolData highestLevelTool = loadedTools[0];
		foreach (ToolData loadedTool in loadedTools)
		{
			if (highestLevelTool == null)
			{
				highestLevelTool = loadedTool;
				continue;
			}

			if (loadedTool && loadedTool.Level > highestLevelTool.Level
				|| highestLevelTool.LevelOverride > 0)
			{
				highestLevelTool = loadedTool;
			}
		}

		callBack.Invoke(highestLevelTool);
	}

	/// <summary>
	/// Scans from the end and returns the last equipped entry of the type, or null when none
	/// matches. EquipTool keeps at most one entry per type, so normally only one can match.
	/// </summary>
	public ToolSaveData GetToolEquipped(ToolType type)
	{
		for (int i = EquippedTools.Count - 1; i >= 0; i--)
		{
			ToolSaveData equippedTool = EquippedTools[i];
			if (equippedTool.Type == type)
			{
				return equippedTool;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the asset's name as the save key.
	/// </summary>
	public void UnlockTool(ToolData toolData, bool equip = false, bool save = true, bool spawnTools = false)
	{
		UnlockTool(toolData.name, toolData.Type, equip, save, spawnTools);
	}

	/// <summary>
	/// Adds the key to the list and cache at once, then does everything else in the LoadToolData
	/// callback. The tier raise, equip, spawn and save therefore happen only when the load calls
	/// back.
	/// </summary>
	public void UnlockTool(string key, ToolType type, bool equip = false, bool save = true, bool spawnTools = false)
	{
		// An already-unlocked key returns here, so equip, save and spawnTools are ignored for it.
		if (IsToolUnlocked(key))
			return;

		ToolSaveData toolSaveData = new ToolSaveData(key, type);
		UnlockedTools.Add(toolSaveData);
		// Cannot collide, because IsToolUnlocked checked this cache just above.
		unlockedToolsCache.Add(key, toolSaveData);

		AssetManager.I.Assets.ToolRepository.LoadToolData(type, key, toolData =>
		{
			// The refinery tier is the tool's Level plus one: Level 3 gives tier 4. If the stored
			// TierCurrent for that refinery is 2, it is set to 4. A tier equal to or below the
			// stored one leaves it unchanged, and a null load gives tier 0 and skips the raise.
			int tier = toolData ? toolData.Level + 1 : 0;
			if (toolData && tier > SaveManager.I.Game.GetRefineryTierSaveData(toolData.RefineryType).TierCurrent)
			{
				SaveManager.I.Game.SetRefineryTier(toolData.RefineryType, tier);
				// RefreshTools is indexed by the numeric value of the ToolType.
				EventManager.Events.RefreshTools[(int)type].Invoke();
			}

			if (equip)
			{
				EquipTool(key, type);
			}

			if (spawnTools)
			{
				// Each object in the chain is checked before use, so the spawn is skipped when no
				// level, player or inventory is present.
				if (LevelManager.I && LevelManager.I.CurrentLevel)
				{
					Level level = LevelManager.I.CurrentLevel;

					if (level && level.MainPlayer && level.MainPlayer.Inventory)
						level.MainPlayer.Inventory.SpawnToolsAndArmors();
				}
			}

			// Comes last so the saved file includes the equip done above.
			if (save)
				Save();
		});
	}

	public void EquipTool(ToolData toolData, bool unlock = false, bool save = false)
	{
		EquipTool(toolData.name, toolData.Type, unlock, save);
	}

	/// <summary>
	/// Keeps at most one equipped entry per tool type: the current one of the same type is removed
	/// from both list and cache before the new entry is added. A key that is already equipped
	/// returns at once, and save is then ignored.
	/// </summary>
	public void EquipTool(string key, ToolType type, bool unlock = false, bool save = false)
	{
		if (IsToolEquipped(key))
			return;

		ToolSaveData toolSaveData = GetToolEquipped(type);
		if (toolSaveData != null)
		{
			EquippedTools.Remove(toolSaveData);
			equippedToolsCache.Remove(toolSaveData.Key);
		}

		// A new object is created instead of reusing the unlocked entry, so renaming equipped keys
		// later does not change UnlockedTools.
		ToolSaveData equippedTool = new ToolSaveData(key, type);
		EquippedTools.Add(equippedTool);
		equippedToolsCache.Add(key, equippedTool);

		if (unlock)
			UnlockTool(key, type, false, false, false);

		if (save)
			Save();
	}

	/// <summary>
	/// Answers from the cache, not the list, which is why every mutating method here updates both.
	/// </summary>
	public bool IsToolUnlocked(string key)
	{
		return unlockedToolsCache.ContainsKey(key);
	}

	public bool IsToolEquipped(string key)
	{
		return equippedToolsCache.ContainsKey(key);
	}

	/// <summary>
	/// The list and cache are cleared together so the membership checks stay in step with the list.
	/// </summary>
	public void ClearUnlockedTools()
	{
		UnlockedTools.Clear();
		unlockedToolsCache.Clear();
	}

	public void ClearEquippedTools()
	{
		EquippedTools.Clear();
		equippedToolsCache.Clear();
	}

	/// <summary>
	/// Clears both the equipped and unlocked tool lists and their caches.
	/// </summary>
	public void ClearTools()
	{
		ClearEquippedTools();
		ClearUnlockedTools();
	}

	/// <summary>
	/// Loads data for every unlocked tool and keeps, per type, the highest Level among entries
	/// whose LevelOverride is 0 or less. Once the last load has called back, it compares each type
	/// with the stored refinery tier.
	/// </summary>
	private void SynchronizeTools()
	{
		var highestUnlockedTools = new Dictionary<ToolType, ToolData>();

		// amount counts finished callbacks, including ones that return null data. The reconcile
		// step runs once, in whichever callback brings amount up to count.
		var amount = 0;
		var count = UnlockedTools.Count;

		if (count > 0)
		{
			for (int i = count - 1; i >= 0; i--)
			{
				AssetManager.I.Assets.ToolRepository.LoadToolData(UnlockedTools[i].Type, UnlockedTools[i].Key, toolData =>
				{
					if (toolData)
					{
						if (!highestUnlockedTools.ContainsKey(toolData.Type))
						{
							// An entry with LevelOverride above 0 never becomes the highest for
							// its type, even when it is the only one loaded.
							if (toolData.LevelOverride <= 0)
								highestUnlockedTools.Add(toolData.Type, toolData);
						}
						else if (toolData.Level > highestUnlockedTools[toolData.Type].Level && toolData.LevelOverride <= 0)
						{
							highestUnlockedTools[toolData.Type] = toolData;
						}
					}

					amount++;

					if (count == amount)
					{
						// Pickaxe, Axe and Sword always get an entry, null when nothing qualifies,
						// so those three types are reconciled even with no qualifying unlocked
						// tool.
						if (!highestUnlockedTools.ContainsKey(ToolType.Pickaxe))
							highestUnlockedTools.Add(ToolType.Pickaxe, null);

						if (!highestUnlockedTools.ContainsKey(ToolType.Axe))
							highestUnlockedTools.Add(ToolType.Axe, null);

						if (!highestUnlockedTools.ContainsKey(ToolType.Sword))
							highestUnlockedTools.Add(ToolType.Sword, null);

						foreach (var item in highestUnlockedTools)
						{
							var type = item.Key;
							var tool = item.Value;

							RefineryType refineryType;
							int tier;
							if (tool)
							{
								refineryType = tool.RefineryType;
								// Same rule as UnlockTool: tier is Level plus one, so a highest
								// axe at Level 2 gives tier 3.
								tier = tool.Level + 1;
							}
							else
							{
								// With no tool there is no RefineryType to read, so the refinery
								// is chosen from the tool type and the tier counts as 0.
								switch (type)
								{
								case ToolType.Axe:
									refineryType = RefineryType.Axe;
									break;
								case ToolType.Pickaxe:
									refineryType = RefineryType.Pickaxe;
									break;
								case ToolType.Sword:
									refineryType = RefineryType.Sword;
									break;
								default:
									refineryType = RefineryType.None;
									break;
								}
								tier = 0;
							}

							int highestTier = SaveManager.I.Game.GetRefineryTierSaveData(refineryType).TierCurrent;
							// A raise happens only when a tool exists and its tier is above the
							// stored one. The refresh event is indexed by the tool type.
							if (tool && tier > highestTier)
							{
								SaveManager.I.Game.SetRefineryTier(tool.RefineryType, tier);
								EventManager.Events.RefreshTools[(int)type].Invoke();
							}
							else if (tier < highestTier)
							{
								// The stored tier is ahead of the tools found, so the tool at
								// highestTier - 1 (the inverse of tier = Level + 1) is loaded,
								// unlocked, equipped and saved. A stored tier of 5 with a highest
								// Level of 2 asks for 4.
								AssetManager.I.Assets.ToolRepository.LoadToolData(type, highestTier - 1, missingToolData =>
								{
									if (missingToolData)
										UnlockTool(missingToolData, true, true);
								});
							}

							// Equipped entries of this type are renamed to the highest unlocked
							// tool in place, and their cache keys are renamed with them.
							if (tool)
							{
								foreach (ToolSaveData equippedTool in EquippedTools)
								{
									if (equippedTool.Type == type && equippedTool.Key != tool.name)
									{
										equippedToolsCache.Remove(equippedTool.Key);
										equippedTool.Key = tool.name;
										equippedToolsCache[equippedTool.Key] = equippedTool;
									}
								}
							}
						}
					}
				});
			}
		}
		else
		{
			// With no unlocked tools every entry below is null, so each of the three types takes
			// the tier-0 path. A type acts only when its stored tier is above 0, and then loads
			// and unlocks the tool at stored tier minus one.
			if (!highestUnlockedTools.ContainsKey(ToolType.Pickaxe))
				highestUnlockedTools.Add(ToolType.Pickaxe, null);

			if (!highestUnlockedTools.ContainsKey(ToolType.Axe))
				highestUnlockedTools.Add(ToolType.Axe, null);

			if (!highestUnlockedTools.ContainsKey(ToolType.Sword))
				highestUnlockedTools.Add(ToolType.Sword, null);

			foreach (var item in highestUnlockedTools)
			{
				var type = item.Key;
				var tool = item.Value;

				RefineryType refineryType;
				int tier;
				if (tool)
				{
					refineryType = tool.RefineryType;
					tier = tool.Level + 1;
				}
				else
				{
					switch (type)
					{
					case ToolType.Axe:
						refineryType = RefineryType.Axe;
						break;
					case ToolType.Pickaxe:
						refineryType = RefineryType.Pickaxe;
						break;
					case ToolType.Sword:
						refineryType = RefineryType.Sword;
						break;
					default:
						refineryType = RefineryType.None;
						break;
					}
					tier = 0;
				}

				int highestTier = SaveManager.I.Game.GetRefineryTierSaveData(refineryType).TierCurrent;
				if (tool && tier > highestTier)
				{
					SaveManager.I.Game.SetRefineryTier(tool.RefineryType, tier);
					EventManager.Events.RefreshTools[(int)type].Invoke();
				}
				else if (tier < highestTier)
				{
					AssetManager.I.Assets.ToolRepository.LoadToolData(type, highestTier - 1, missingToolData =>
					{
						if (missingToolData)
							UnlockTool(missingToolData, true, true);
					});
				}

				if (tool)
				{
					foreach (ToolSaveData equippedTool in EquippedTools)
					{
						if (equippedTool.Type == type && equippedTool.Key != tool.name)
						{
							equippedTool.Key = tool.name;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The key/type pair saved for each tool entry. Key has a setter so SynchronizeTools can rename
	/// equipped entries in place.
	/// </summary>
	[Serializable]
	public class ToolSaveData
	{
		[SerializeField] private string k;
		[SerializeField] private ToolType t;

		public string Key { get { return k; } set { k = value; } }
		public ToolType Type { get { return t; } set { t = value; } }

		public ToolSaveData(string key, ToolType type)
		{
			this.k = key;
			this.t = type;
		}
	}

	#endregion

	#region Armors

	/// <summary>
	/// The armor counterpart of GetUnlockedTools: it returns matches in reverse list order, or null
	/// when the IsNullOrEmpty check finds none.
	/// </summary>
	public ArmorSaveData[] GetUnlockedArmor(ArmorType type)
	{
		List<ArmorSaveData> armors = new List<ArmorSaveData>();
		for (int i = UnlockedArmors.Count - 1; i >= 0; i--)
		{
			ArmorSaveData armor = UnlockedArmors[i];
			if (armor.Type == type)
				armors.Add(armor);
		}

		if (!armors.IsNullOrEmpty())
			return armors.ToArray();

		return null;
	}

	/// <summary>
	/// Same load-and-poll pattern as GetToolHighestLevel. It passes null to callBack when no armor
	/// of the type is unlocked and otherwise waits until every LoadArmorData has called back.
	/// </summary>
	public async void GetArmorHighestLevel(ArmorType type, Action<ArmorData> callBack)
	{
		ArmorSaveData[] armors = GetUnlockedArmor(type);
		if (armors.IsNullOrEmpty())
		{
			callBack.Invoke(null);
			return;
		}

		List<ArmorData> loadedArmors = new List<ArmorData>();

		for (int i = 0; i < armors.Length; i++)
		{
			AssetManager.I.Assets.ArmorRepository.LoadArmorData(armors[i].Key, armorData =>
			{
				loadedArmors.Add(armorData);
			});
		}

		while (loadedArmors.Count != armors.Length)
		{
			await Task.Yield();
		}

		ArmorData highestLevelArmor = loadedArmors[0];
		foreach (ArmorData loadedArmor in loadedArmors)
		{
			// Null loads are never chosen. A non-null entry replaces the pick when the pick is
			// null, when the entry's Level is higher, or when the pick has a LevelOverride above
			// 0.
			if (loadedArmor != null && (highestLevelArmor == null || loadedArmor.Level > highestLevelArmor.Level
				|| highestLevelArmor.LevelOverride > 0))
			{
				highestLevelArmor = loadedArmor;
			}
		}

		callBack.Invoke(highestLevelArmor);
	}

	/// <summary>
	/// Scans from the end and returns the last equipped armor of the type, or null when none
	/// matches.
	/// </summary>
	public ArmorSaveData GetArmorEquipped(ArmorType type)
	{
		for (int i = EquippedArmors.Count - 1; i >= 0; i--)
		{
			ArmorSaveData equippedArmor = EquippedArmors[i];
			if (equippedArmor.Type == type)
			{
				return equippedArmor;
			}
		}

		return null;
	}

	public void UnlockArmor(ArmorData armorData, bool equip = false, bool save = true, bool spawnArmors = false, bool preUnlock = false)
	{
		UnlockArmor(armorData.name, armorData.Type, equip, save, spawnArmors, preUnlock);
	}

	/// <summary>
	/// Unlike UnlockTool, this adds the entry and equips right away, before the asynchronous step.
	/// Only the tier update, spawn and save wait for the highest-armor callback.
	/// </summary>
	public void UnlockArmor(string key, ArmorType type, bool equip = false, bool save = true, bool spawnArmors = false, bool preUnlock = false)
	{
		if (IsArmorUnlocked(key))
			return;

		ArmorSaveData armorSaveData = new ArmorSaveData(key, type);
		UnlockedArmors.Add(armorSaveData);
		unlockedArmorsCache.Add(key, armorSaveData);

		if (equip)
		{
			// Equipping first puts the key into equippedArmorsCache, which is the set
			// GetHighestUnlockedArmorsDictionary reads. An armor unlocked with equip false does
			// not feed into the tier check below.
			EquipArmor(key, type);
		}

		GetHighestUnlockedArmorsDictionary(highestUnlockedArmors =>
		{
			// Both armor types are checked whatever type was just unlocked. A highest chestplate
			// at Level 3 gives tier 4, and a type missing from the dictionary gives 0.
			int chestplateTier = highestUnlockedArmors.ContainsKey(ArmorType.Chestplate) ? highestUnlockedArmors[ArmorType.Chestplate].Level + 1 : 0;
			int helmetTier = highestUnlockedArmors.ContainsKey(ArmorType.Helmet) ? highestUnlockedArmors[ArmorType.Helmet].Level + 1 : 0;
			// preUnlock raises only the chestplate tier by one more, so Level 3 becomes tier 5.
			// The helmet tier is unaffected.
			if (preUnlock) chestplateTier++;
			int highestTierHelmet = SaveManager.I.Game.GetRefineryTierSaveData(RefineryType.TailorHelmet).TierCurrent;
			int highestTierChestplate = SaveManager.I.Game.GetRefineryTierSaveData(RefineryType.TailorChestplate).TierCurrent;
			// A stored tier is only ever raised here, never lowered, and the matching
			// RefreshArmors event fires for each raise.
			if (chestplateTier > highestTierChestplate)
			{
				SaveManager.I.Game.SetRefineryTier(RefineryType.TailorChestplate, chestplateTier);
				EventManager.Events.RefreshArmors[(int)ArmorType.Chestplate].Invoke();
			}
			if (helmetTier > highestTierHelmet)
			{
				SaveManager.I.Game.SetRefineryTier(RefineryType.TailorHelmet, helmetTier);
				EventManager.Events.RefreshArmors[(int)ArmorType.Helmet].Invoke();
			}

			if (spawnArmors)
			{
				if (LevelManager.I && LevelManager.I.CurrentLevel)
				{
					Level level = LevelManager.I.CurrentLevel;

					if (level && level.MainPlayer && level.MainPlayer.Inventory)
						level.MainPlayer.Inventory.SpawnToolsAndArmors();
				}
			}

			if (save)
				Save();
		});
	}

	public void EquipArmor(ArmorData armorData, bool unlock = false, bool save = false)
	{
		EquipArmor(armorData.name, armorData.Type, unlock, save);
	}

	/// <summary>
	/// Keeps at most one equipped armor per type by removing the current one of the same type from
	/// list and cache first. An already-equipped key returns at once and ignores unlock and save.
	/// </summary>
	public void EquipArmor(string key, ArmorType type, bool unlock = false, bool save = false)
	{
		if (IsArmorEquipped(key))
			return;

		ArmorSaveData armorSaveData = GetArmorEquipped(type);
		if (armorSaveData != null)
		{
			EquippedArmors.Remove(armorSaveData);
			equippedArmorsCache.Remove(armorSaveData.Key);
		}

		ArmorSaveData equippedArmor = new ArmorSaveData(key, type);
		EquippedArmors.Add(equippedArmor);
		equippedArmorsCache.Add(key, equippedArmor);

		// All flags are false: this does not re-equip, does not save on its own and does not spend
		// a preUnlock raise.
		if (unlock)
			UnlockArmor(key, type, false, false, false, false);

		if (save)
			Save();
	}

	/// <summary>
	/// Answers from the cache, which Initialize and every mutating method keep in step with
	/// UnlockedArmors.
	/// </summary>
	public bool IsArmorUnlocked(string key)
	{
		return unlockedArmorsCache.ContainsKey(key);
	}

	public bool IsArmorEquipped(string key)
	{
		return equippedArmorsCache.ContainsKey(key);
	}

	public void ClearUnlockedArmors()
	{
		UnlockedArmors.Clear();
		unlockedArmorsCache.Clear();
	}

	public void ClearEquippedArmors()
	{
		EquippedArmors.Clear();
		equippedArmorsCache.Clear();
	}

	public void ClearArmors()
	{
		ClearEquippedArmors();
		ClearUnlockedArmors();
	}

	/// <summary>
	/// Reconciles the chestplate and helmet refinery tiers with the highest equipped armor of each
	/// type. Tiers are raised to match, a missing armor is loaded and unlocked when the stored tier
	/// is ahead, and equipped slots are then pointed at the highest entry.
	/// </summary>
	private void SynchronizeArmors()
	{
		GetHighestUnlockedArmorsDictionary(highestUnlockedArmors =>
		{
			int chestplateTier = highestUnlockedArmors.ContainsKey(ArmorType.Chestplate) ? highestUnlockedArmors[ArmorType.Chestplate].Level + 1 : 0;
			int helmetTier = highestUnlockedArmors.ContainsKey(ArmorType.Helmet) ? highestUnlockedArmors[ArmorType.Helmet].Level + 1 : 0;
			int highestTierHelmet = SaveManager.I.Game.GetRefineryTierSaveData(RefineryType.TailorHelmet).TierCurrent;
			int highestTierChestplate = SaveManager.I.Game.GetRefineryTierSaveData(RefineryType.TailorChestplate).TierCurrent;
			// No RefreshArmors event fires here, unlike in UnlockArmor.
			if (chestplateTier > highestTierChestplate)
			{
				SaveManager.I.Game.SetRefineryTier(RefineryType.TailorChestplate, chestplateTier);
			}
			else if (chestplateTier < highestTierChestplate)
			{
				// The stored tier is ahead, so the armor at highestTierChestplate - 1 is loaded.
				// It is then unlocked with equip and save, which calls this type's tier logic
				// again through UnlockArmor.
				AssetManager.I.Assets.ArmorRepository.LoadArmorData(ArmorType.Chestplate, highestTierChestplate - 1, missingArmorData =>
				{
					if (missingArmorData)
						UnlockArmor(missingArmorData, true, true);
				}, false);
			}
			// The helmet follows the same raise-or-load rule as the chestplate.
			if (helmetTier > highestTierHelmet)
			{
				SaveManager.I.Game.SetRefineryTier(RefineryType.TailorHelmet, helmetTier);
			}
			else if (helmetTier < highestTierHelmet)
			{
				AssetManager.I.Assets.ArmorRepository.LoadArmorData(ArmorType.Helmet, highestTierHelmet - 1, missingArmorData =>
				{
					if (missingArmorData)
						UnlockArmor(missingArmorData, true, true);
				}, false);
			}

			if (highestUnlockedArmors.ContainsKey(ArmorType.Chestplate))
			{
				// First throws InvalidOperationException when no unlocked entry has the chosen
				// armor's name. The chosen name must therefore be present in UnlockedArmors.
				ArmorSaveData highestArmorSave = UnlockedArmors.First(x => x.Key == highestUnlockedArmors[ArmorType.Chestplate].name);

				for (int i = 0; i < EquippedArmors.Count; i++)
				{
					if (EquippedArmors[i].Type == ArmorType.Chestplate && EquippedArmors[i].Key != highestArmorSave.Key)
					{
						// The equipped slot is replaced with the entry from UnlockedArmors itself,
						// so both lists then hold the same object; the cache follows it.
						equippedArmorsCache.Remove(EquippedArmors[i].Key);
						EquippedArmors[i] = highestArmorSave;
						equippedArmorsCache[highestArmorSave.Key] = highestArmorSave;
						// Only the first chestplate slot with a different key is replaced.
						break;
					}
				}
			}

			if (highestUnlockedArmors.ContainsKey(ArmorType.Helmet))
			{
				ArmorSaveData highestArmorSave = UnlockedArmors.First(x => x.Key == highestUnlockedArmors[ArmorType.Helmet].name);

				for (int i = 0; i < EquippedArmors.Count; i++)
				{
					// This loop has no break, so every helmet slot whose key differs from the
					// highest is replaced.
					if (EquippedArmors[i].Type == ArmorType.Helmet && EquippedArmors[i].Key != highestArmorSave.Key)
					{
						equippedArmorsCache.Remove(EquippedArmors[i].Key);
						EquippedArmors[i] = highestArmorSave;
						equippedArmorsCache[highestArmorSave.Key] = highestArmorSave;
					}
				}
			}
		});
	}

	/// <summary>
	/// Despite its name, it loads data for each entry in equippedArmorsCache, not for the unlocked
	/// list. Per type it keeps the highest Level among entries whose LevelOverride is 0 or less,
	/// and types with no such entry are left out, so callers test ContainsKey. An empty cache
	/// passes an empty dictionary without waiting.
	/// </summary>
	public async void GetHighestUnlockedArmorsDictionary(Action<Dictionary<ArmorType, ArmorData>> callback)
	{
		Dictionary<ArmorType, ArmorData> highestUnlockedArmors = new Dictionary<ArmorType, ArmorData>();

		int loadedArmorCount = 0;
		int equipmentAmount = 0;
		foreach (var equippedItem in equippedArmorsCache)
		{
			// The expected total is counted before each load starts, so a callback that runs
			// immediately cannot make the counts match early.
			equipmentAmount++;
			AssetManager.I.Assets.ArmorRepository.LoadArmorData(equippedItem.Value.Key, armorData =>
			{
				if (!armorData)
				{
					// A null result still counts as finished; otherwise the wait below would never
					// end.
					loadedArmorCount++;
					return;
				}

				if (!highestUnlockedArmors.ContainsKey(armorData.Type))
				{
					if (armorData.LevelOverride <= 0)
						highestUnlockedArmors.Add(armorData.Type, armorData);
				}
				else if (armorData.Level > highestUnlockedArmors[armorData.Type].Level && armorData.LevelOverride <= 0)
				{
					highestUnlockedArmors[armorData.Type] = armorData;
				}

				loadedArmorCount++;
			});
		}

		// Yields until every started load has called back, then hands over the dictionary.
		while (loadedArmorCount != equipmentAmount)
		{
			await Task.Yield();
		}
		callback.Invoke(highestUnlockedArmors);
	}

	/// <summary>
	/// The key/type pair saved for each armor entry. The same object can sit in both UnlockedArmors
	/// and EquippedArmors after SynchronizeArmors replaces a slot.
	/// </summary>
	[Serializable]
	public class ArmorSaveData
	{
		[SerializeField] private string k;
		[SerializeField] private ArmorType t;

		public string Key { get { return k; } set { k = value; } }
		public ArmorType Type { get { return t; } set { t = value; } }

		public ArmorSaveData(string key, ArmorType type)
		{
			// Assigns through the properties, which write the same serialized fields.
			Key = key;
			Type = type;
		}
	}

	#endregion

	#region Old Key Check

	/// <summary>
	/// Maps a legacy item key to its current key. Any key not listed, including one that is already
	/// current, comes back unchanged. A null key matches no case and is returned as null.
	/// </summary>
	public string GetValidItemKey(string oldKey)
	{
		// The new numbers do not follow one fixed offset from the old names, so each mapping must
		// be edited as its own case.
		switch (oldKey)
		{
		case "Axe1":
			return "ToolDataAxe0";
		case "Axe2":
			return "ToolDataAxe1";
		case "Axe3":
			return "ToolDataAxe2";
		case "Axe4":
			return "ToolDataAxe3";
		case "Axe5":
			return "ToolDataAxe4";
		case "Axe6":
			return "ToolDataAxe5";
		case "Axe7":
			return "ToolDataAxe6";
		case "Axe8":
			return "ToolDataAxe7";
		case "Axe9":
			return "ToolDataAxe8";
		case "Axe10":
			return "ToolDataAxe9";
		case "Axe11":
			return "ToolDataAxe10";
		case "Axe12":
			return "ToolDataAxe11";
		case "Axe13":
			return "ToolDataAxe12";
		case "Axe14":
			return "ToolDataAxe13";
		case "Axe15":
			return "ToolDataAxe14";
		case "Axe16":
			return "ToolDataAxe15";
		case "Axe17":
			return "ToolDataAxe16";
		case "Axe18":
			return "ToolDataAxe17";
		case "Axe19":
			return "ToolDataAxe18";
		case "Axe20":
			return "ToolDataAxe19";
		case "Axe21":
			return "ToolDataAxe20";
		case "Axe22":
			return "ToolDataAxe21";
		case "Axe23":
			return "ToolDataAxe22";
		case "Axe24":
			return "ToolDataAxe23";
		case "ToolDataAxeTier4A":
			return "ToolDataAxe25";
		case "ToolDataAxeTier4B":
			return "ToolDataAxe26";
		case "ToolDataAxeTier4C":
			return "ToolDataAxe27";
		case "ToolDataAxeTier4D":
			return "ToolDataAxe28";
		case "ToolDataAxeTier4E":
			return "ToolDataAxe29";
		case "ToolDataAxeTier4F":
			return "ToolDataAxe30";
		case "ToolDataAxeTier4G":
			return "ToolDataAxe31";
		case "ToolDataAxeTier4H":
			return "ToolDataAxe32";
		case "ToolDataAxeTier5A":
			return "ToolDataAxe33";
		case "ToolDataAxeTier5B":
			return "ToolDataAxe34";
		case "ToolDataAxeTier5C":
			return "ToolDataAxe35";
		case "ToolDataAxeTier5D":
			return "ToolDataAxe36";
		case "ToolDataAxeTier5E":
			return "ToolDataAxe37";
		case "ToolDataAxeTier5F":
			return "ToolDataAxe38";
		case "ToolDataAxeTier5G":
			return "ToolDataAxe39";
		case "ToolDataAxeTier5H":
			return "ToolDataAxe40";
		case "AxeTier6A":
			return "ToolDataAxe41";
		case "AxeTier6B":
			return "ToolDataAxe42";
		case "AxeTier6C":
			return "ToolDataAxe43";
		case "AxeTier6D":
			return "ToolDataAxe44";
		case "AxeTier6E":
			return "ToolDataAxe45";
		case "AxeTier6F":
			return "ToolDataAxe46";
		case "AxeTier6G":
			return "ToolDataAxe47";
		case "AxeTier6H":
			return "ToolDataAxe48";
		case "AxeTier7A":
			return "ToolDataAxe49";
		case "AxeTier7B":
			return "ToolDataAxe50";
		case "AxeTier7C":
			return "ToolDataAxe51";
		case "AxeTier7D":
			return "ToolDataAxe52";
		case "AxeTier7E":
			return "ToolDataAxe53";
		case "AxeTier7F":
			return "ToolDataAxe54";
		case "AxeTier7G":
			return "ToolDataAxe55";
		case "AxeTier7H":
			return "ToolDataAxe56";
		case "AxeTier7I":
			return "ToolDataAxe57";
		case "AxeTop":
			return "ToolDataAxe24";
		case "Pickaxe1":
			return "ToolDataPickaxe0";
		case "Pickaxe2":
			return "ToolDataPickaxe1";
		case "Pickaxe3":
			return "ToolDataPickaxe2";
		case "Pickaxe4":
			return "ToolDataPickaxe3";
		case "Pickaxe5":
			return "ToolDataPickaxe4";
		case "Pickaxe6":
			return "ToolDataPickaxe5";
		case "Pickaxe7":
			return "ToolDataPickaxe6";
		case "Pickaxe8":
			return "ToolDataPickaxe7";
		case "Pickaxe9":
			return "ToolDataPickaxe8";
		case "Pickaxe10":
			return "ToolDataPickaxe9";
		case "Pickaxe11":
			return "ToolDataPickaxe10";
		case "Pickaxe12":
			return "ToolDataPickaxe11";
		case "Pickaxe13":
			return "ToolDataPickaxe12";
		case "Pickaxe14":
			return "ToolDataPickaxe13";
		case "Pickaxe15":
			return "ToolDataPickaxe14";
		case "Pickaxe16":
			return "ToolDataPickaxe15";
		case "Pickaxe17":
			return "ToolDataPickaxe16";
		case "Pickaxe18":
			return "ToolDataPickaxe17";
		case "Pickaxe19":
			return "ToolDataPickaxe18";
		case "Pickaxe20":
			return "ToolDataPickaxe19";
		case "Pickaxe21":
			return "ToolDataPickaxe20";
		case "Pickaxe22":
			return "ToolDataPickaxe21";
		case "Pickaxe23":
			return "ToolDataPickaxe22";
		case "Pickaxe24":
			return "ToolDataPickaxe23";
		case "Pickaxe25":
			return "ToolDataPickaxe24";
		case "ToolDataPickaxeTier4A":
			return "ToolDataPickaxe25";
		case "ToolDataPickaxeTier4B":
			return "ToolDataPickaxe26";
		case "ToolDataPickaxeTier4C":
			return "ToolDataPickaxe27";
		case "ToolDataPickaxeTier4D":
			return "ToolDataPickaxe28";
		case "ToolDataPickaxeTier4E":
			return "ToolDataPickaxe29";
		case "ToolDataPickaxeTier4F":
			return "ToolDataPickaxe30";
		case "ToolDataPickaxeTier4G":
			return "ToolDataPickaxe31";
		case "ToolDataPickaxeTier4H":
			return "ToolDataPickaxe32";
		case "ToolDataPickaxeTier5A":
			return "ToolDataPickaxe33";
		case "ToolDataPickaxeTier5B":
			return "ToolDataPickaxe34";
		case "ToolDataPickaxeTier5C":
			return "ToolDataPickaxe35";
		case "ToolDataPickaxeTier5D":
			return "ToolDataPickaxe36";
		case "ToolDataPickaxeTier5E":
			return "ToolDataPickaxe37";
		case "ToolDataPickaxeTier5F":
			return "ToolDataPickaxe38";
		case "ToolDataPickaxeTier5G":
			return "ToolDataPickaxe39";
		case "ToolDataPickaxeTier5H":
			return "ToolDataPickaxe40";
		case "PickaxeTier6A":
			return "ToolDataPickaxe41";
		case "PickaxeTier6B":
			return "ToolDataPickaxe42";
		case "PickaxeTier6C":
			return "ToolDataPickaxe43";
		case "PickaxeTier6D":
			return "ToolDataPickaxe44";
		case "PickaxeTier6E":
			return "ToolDataPickaxe45";
		case "PickaxeTier6F":
			return "ToolDataPickaxe46";
		case "PickaxeTier6G":
			return "ToolDataPickaxe47";
		case "PickaxeTier6H":
			return "ToolDataPickaxe48";
		case "PickaxeTier6I":
			return "ToolDataPickaxe49";
		case "PickaxeTier7A":
			return "ToolDataPickaxe50";
		case "PickaxeTier7B":
			return "ToolDataPickaxe51";
		case "PickaxeTier7C":
			return "ToolDataPickaxe52";
		case "PickaxeTier7D":
			return "ToolDataPickaxe53";
		case "PickaxeTier7E":
			return "ToolDataPickaxe54";
		case "PickaxeTier7F":
			return "ToolDataPickaxe55";
		case "PickaxeTier7G":
			return "ToolDataPickaxe56";
		case "PickaxeTier7H":
			return "ToolDataPickaxe57";
		case "Sword1":
			return "ToolDataSword0";
		case "Sword2":
			return "ToolDataSword1";
		case "Sword3":
			return "ToolDataSword2";
		case "Sword4":
			return "ToolDataSword3";
		case "Sword5":
			return "ToolDataSword4";
		case "Sword6":
			return "ToolDataSword5";
		case "Sword7":
			return "ToolDataSword6";
		case "Sword8":
			return "ToolDataSword7";
		case "Sword9":
			// Sword9 through Sword16 map to 16 through 23, because 8 through 15 are taken by the
			// Excalibur entries below.
			return "ToolDataSword16";
		case "Sword10":
			return "ToolDataSword17";
		case "Sword11":
			return "ToolDataSword18";
		case "Sword12":
			return "ToolDataSword19";
		case "Sword13":
			return "ToolDataSword20";
		case "Sword14":
			return "ToolDataSword21";
		case "Sword15":
			return "ToolDataSword22";
		case "Sword16":
			return "ToolDataSword23";
		case "Excalibur":
			return "ToolDataSword8";
		case "Excalibur2":
			return "ToolDataSword9";
		case "Excalibur3":
			return "ToolDataSword10";
		case "Excalibur4":
			return "ToolDataSword11";
		case "Excalibur5":
			return "ToolDataSword12";
		case "Excalibur6":
			return "ToolDataSword13";
		case "Excalibur7":
			return "ToolDataSword14";
		case "Excalibur8":
			return "ToolDataSword15";
		case "ToolDataSwordTier4A":
			return "ToolDataSword24";
		case "ToolDataSwordTier4B":
			return "ToolDataSword25";
		case "ToolDataSwordTier4C":
			return "ToolDataSword26";
		case "ToolDataSwordTier4D":
			return "ToolDataSword27";
		case "ToolDataSwordTier4E":
			return "ToolDataSword28";
		case "ToolDataSwordTier4F":
			return "ToolDataSword29";
		case "ToolDataSwordTier4G":
			return "ToolDataSword30";
		case "ToolDataSwordTier4H":
			return "ToolDataSword31";
		case "ToolDataSwordTier5A":
			return "ToolDataSword32";
		case "ToolDataSwordTier5B":
			return "ToolDataSword33";
		case "ToolDataSwordTier5C":
			return "ToolDataSword34";
		case "ToolDataSwordTier5D":
			return "ToolDataSword35";
		case "ToolDataSwordTier5E":
			return "ToolDataSword36";
		case "ToolDataSwordTier5F":
			return "ToolDataSword37";
		case "ToolDataSwordTier5G":
			return "ToolDataSword38";
		case "ToolDataSwordTier5H":
			return "ToolDataSword39";
		case "ToolDataSwordTier5I":
			return "ToolDataSword40";
		case "SwordTier6A":
			return "ToolDataSword41";
		case "SwordTier6B":
			return "ToolDataSword42";
		case "SwordTier6C":
			return "ToolDataSword43";
		case "SwordTier6D":
			return "ToolDataSword44";
		case "SwordTier6E":
			return "ToolDataSword45";
		case "SwordTier6F":
			return "ToolDataSword46";
		case "SwordTier6G":
			return "ToolDataSword47";
		case "SwordTier6H":
			return "ToolDataSword48";
		case "SwordTier7A":
			return "ToolDataSword49";
		case "SwordTier7B":
			return "ToolDataSword50";
		case "SwordTier7C":
			return "ToolDataSword51";
		case "SwordTier7D":
			return "ToolDataSword52";
		case "SwordTier7E":
			return "ToolDataSword53";
		case "SwordTier7F":
			return "ToolDataSword54";
		case "SwordTier7G":
			return "ToolDataSword55";
		case "SwordTier7H":
			return "ToolDataSword56";
		// Chestplate keys are spread over several groups; the numbered group from 0 follows this
		// one.
		case "ChestpieceTier5A":
			return "ArmorDataChestplate33";
		case "ChestpieceTier5B":
			return "ArmorDataChestplate34";
		case "ChestpieceTier5C":
			return "ArmorDataChestplate35";
		case "ChestpieceTier5D":
			return "ArmorDataChestplate36";
		case "ChestpieceTier5E":
			return "ArmorDataChestplate37";
		case "ChestpieceTier5F":
			return "ArmorDataChestplate38";
		case "ChestpieceTier5G":
			return "ArmorDataChestplate39";
		case "ChestpieceTier5H":
			return "ArmorDataChestplate40";
		case "ChestpieceTier6A":
			return "ArmorDataChestplate41";
		case "ChestpieceTier6B":
			return "ArmorDataChestplate42";
		case "ChestpieceTier6C":
			return "ArmorDataChestplate43";
		case "ChestpieceTier6D":
			return "ArmorDataChestplate44";
		case "ChestpieceTier6E":
			return "ArmorDataChestplate45";
		case "ChestpieceTier6F":
			return "ArmorDataChestplate46";
		case "ChestpieceTier6G":
			return "ArmorDataChestplate47";
		case "ChestpieceTier6H":
			return "ArmorDataChestplate48";
		case "Chestplate1":
			return "ArmorDataChestplate0";
		case "Chestplate2":
			return "ArmorDataChestplate1";
		case "Chestplate3":
			return "ArmorDataChestplate2";
		case "Chestplate4":
			return "ArmorDataChestplate3";
		case "Chestplate5":
			return "ArmorDataChestplate4";
		case "Chestplate6":
			return "ArmorDataChestplate5";
		case "Chestplate7":
			return "ArmorDataChestplate6";
		case "Chestplate8":
			return "ArmorDataChestplate7";
		case "Chestplate9":
			return "ArmorDataChestplate8";
		case "Chestplate10":
			return "ArmorDataChestplate9";
		case "Chestplate11":
			return "ArmorDataChestplate10";
		case "Chestplate12":
			return "ArmorDataChestplate11";
		case "Chestplate13":
			return "ArmorDataChestplate12";
		case "Chestplate14":
			return "ArmorDataChestplate13";
		case "Chestplate15":
			return "ArmorDataChestplate14";
		case "Chestplate16":
			return "ArmorDataChestplate15";
		case "ArmorDataChestplateTier3A":
			return "ArmorDataChestplate16";
		case "ArmorDataChestplateTier3B":
			return "ArmorDataChestplate17";
		case "ArmorDataChestplateTier3C":
			return "ArmorDataChestplate18";
		case "ArmorDataChestplateTier3D":
			return "ArmorDataChestplate19";
		case "ArmorDataChestplateTier3E":
			return "ArmorDataChestplate20";
		case "ArmorDataChestplateTier3F":
			return "ArmorDataChestplate21";
		case "ArmorDataChestplateTier3G":
			return "ArmorDataChestplate22";
		case "ArmorDataChestplateTier3H":
			return "ArmorDataChestplate23";
		case "ArmorDataChestplateTier3IAlien":
			return "ArmorDataChestplate24";
		case "ArmorDataChestplateTier4A":
			return "ArmorDataChestplate25";
		case "ArmorDataChestplateTier4B":
			return "ArmorDataChestplate26";
		case "ArmorDataChestplateTier4C":
			return "ArmorDataChestplate27";
		case "ArmorDataChestplateTier4D":
			return "ArmorDataChestplate28";
		case "ArmorDataChestplateTier4E":
			return "ArmorDataChestplate29";
		case "ArmorDataChestplateTier4F":
			return "ArmorDataChestplate30";
		case "ArmorDataChestplateTier4G":
			return "ArmorDataChestplate31";
		case "ArmorDataChestplateTier4H":
			return "ArmorDataChestplate32";
		case "Helmet1":
			return "ArmorDataHelmet0";
		case "Helmet2":
			return "ArmorDataHelmet1";
		case "Helmet3":
			return "ArmorDataHelmet2";
		case "Helmet4":
			return "ArmorDataHelmet3";
		case "Helmet5":
			return "ArmorDataHelmet4";
		case "Helmet6":
			return "ArmorDataHelmet5";
		case "Helmet7":
			return "ArmorDataHelmet6";
		case "Helmet8":
			return "ArmorDataHelmet7";
		case "Helmet9":
			return "ArmorDataHelmet8";
		case "Helmet10":
			return "ArmorDataHelmet9";
		case "Helmet11":
			return "ArmorDataHelmet10";
		case "Helmet12":
			return "ArmorDataHelmet11";
		case "Helmet13":
			return "ArmorDataHelmet12";
		case "Helmet14":
			return "ArmorDataHelmet13";
		case "Helmet15":
			return "ArmorDataHelmet14";
		case "Helmet16":
			return "ArmorDataHelmet15";
		case "ArmorDataHelmetTier3A":
			return "ArmorDataHelmet16";
		case "ArmorDataHelmetTier3B":
			return "ArmorDataHelmet17";
		case "ArmorDataHelmetTier3C":
			return "ArmorDataHelmet18";
		case "ArmorDataHelmetTier3D":
			return "ArmorDataHelmet19";
		case "ArmorDataHelmetTier3E":
			return "ArmorDataHelmet20";
		case "ArmorDataHelmetTier3F":
			return "ArmorDataHelmet21";
		case "ArmorDataHelmetTier3G":
			return "ArmorDataHelmet22";
		case "ArmorDataHelmetTier3H":
			return "ArmorDataHelmet23";
		case "ArmorDataHelmetTier3IAlien":
			return "ArmorDataHelmet24";
		case "ArmorDataHelmetTier4A":
			return "ArmorDataHelmet25";
		case "ArmorDataHelmetTier4B":
			return "ArmorDataHelmet26";
		case "ArmorDataHelmetTier4C":
			return "ArmorDataHelmet27";
		case "ArmorDataHelmetTier4D":
			return "ArmorDataHelmet28";
		case "ArmorDataHelmetTier4E":
			return "ArmorDataHelmet29";
		case "ArmorDataHelmetTier4F":
			return "ArmorDataHelmet30";
		case "ArmorDataHelmetTier4G":
			return "ArmorDataHelmet31";
		case "ArmorDataHelmetTier4H":
			return "ArmorDataHelmet32";
		case "HelmetTier5A":
			return "ArmorDataHelmet33";
		case "HelmetTier5B":
			return "ArmorDataHelmet34";
		case "HelmetTier5C":
			return "ArmorDataHelmet35";
		case "HelmetTier5D":
			return "ArmorDataHelmet36";
		case "HelmetTier5E":
			return "ArmorDataHelmet37";
		case "HelmetTier5F":
			return "ArmorDataHelmet38";
		case "HelmetTier5G":
			return "ArmorDataHelmet39";
		case "HelmetTier5H":
			return "ArmorDataHelmet40";
		case "HelmetTier6A":
			return "ArmorDataHelmet41";
		case "HelmetTier6B":
			return "ArmorDataHelmet42";
		case "HelmetTier6C":
			return "ArmorDataHelmet43";
		case "HelmetTier6D":
			return "ArmorDataHelmet44";
		case "HelmetTier6E":
			return "ArmorDataHelmet45";
		case "HelmetTier6F":
			return "ArmorDataHelmet46";
		case "HelmetTier6G":
			return "ArmorDataHelmet47";
		case "HelmetTier6H":
			return "ArmorDataHelmet48";
		// Falls through to the input, so feeding an already-converted key in again leaves it as it
		// is.
		default:
			return oldKey;
		}
	}

	#endregion
}

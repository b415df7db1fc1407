/*
 * Manages the player's tools and armor on top of PawnInventory. Initialize caches the Player,
 * registers four tool-switching handlers on its PlayerControls at the default priority 0, and
 * hooks skin changes so that tools and armor are reloaded from the save or the pawn's defaults.
 * Tool changes come either from direct switch actions or from rotating through toolRotation; both
 * paths refuse while combat is busy and finish a running tool action before equipping. Each equip
 * that leaves a tool in hand stores its type in the save, raises the equip event and recolors the
 * skin's swoosh particles.
 */
using System.Linq;
using Pawns;
using Rennotra.ProcessManagement;
using UnityEngine;
using UnityEngine.InputSystem;

[System.Serializable]
public class PlayerInventory : PawnInventory
{
    /// <summary>
    /// Cycle order used by SetNextTool: Axe, Sword, Pickaxe, then back to Axe.
    /// </summary>
    public static ToolType[] toolRotation = new ToolType[]
    {
        ToolType.Axe,
        ToolType.Sword,
        ToolType.Pickaxe,
    };

    private Player _player;
    
    private bool _inventoryWasOpened;

    private ProcessManager _processManager;
    
    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);

        _processManager = AssetManager.I.ProcessManager;

        _player = (Player)pawn;
        // Requires _player to be set first, since the listeners are added on its Controls.
        SetToolSwitchingActions();
        _player.OnSkinChange += SpawnToolsAndArmors;
    }
    
    public void SetToolSwitchingActions()
    {
        // Registered at priority 0, which RemoveToolSwitchingActions must match. Calling this
        // twice without removing first makes each handler run twice per event.
        _player.Controls.
            AddListener("SwitchPickaxe", SwitchToPickaxe);
        _player.Controls.    
            AddListener("SwitchAxe", SwitchToAxe);
        _player.Controls.
            AddListener("SwitchSword", SwitchToSword);
        _player.Controls.
            AddListener("SwitchTool", OnRotateEquippedToolAction);
    }
    
    public void RemoveToolSwitchingActions()
    {
        _player.Controls.
            RemoveListener("SwitchPickaxe", SwitchToPickaxe);
        _player.Controls.    
            RemoveListener("SwitchAxe", SwitchToAxe);
        _player.Controls.
            RemoveListener("SwitchSword", SwitchToSword);
        _player.Controls.
            RemoveListener("SwitchTool", OnRotateEquippedToolAction);
    }

    public void SpawnToolsAndArmors()
    {
        // Equipping the last saved tool type waits until every tool slot has finished loading.
        SpawnTools(() => EquipTool(SaveManager.I.Items.LastEquippedToolType));
        SpawnArmors();
    }

    public void SetNextTool()
    {
        // While _inventoryWasOpened is set, combat is busy or no tool is owned, rotation does
        // nothing.
        if (_inventoryWasOpened || Pawn.State.CombatBusy || !HasAnyTool())
            return;
        
        _player.Actions.ComboAction = false;
        _player.Actions.AcceptingCombo = false;
        
        // Default
        if (Tool == null && Pawn.Data.ToolsDefault.Length > 0) // Equip default tools if you have none
        {
			// With no tool equipped, the first default tool is taken instead of rotating.
			EquipTool(Pawn.Data.ToolsDefault.FirstOrDefault().Type);
		}
        else
        {
            ToolType GetNextToolInRotation(ToolType previousToolType)
            {
                // A type missing from toolRotation restarts at its first entry without an
                // ownership check. Otherwise the index advances modulo the array length, and
                // unowned types are skipped by recursing from them. From Sword (index 1) the next
                // is (1 + 1) % 3 = 2, Pickaxe; if no pickaxe is owned, recursion from index 2
                // gives (2 + 1) % 3 = 0, Axe.
                var currentIndex = System.Array.IndexOf(toolRotation, previousToolType);

                if (currentIndex < 0)
                    return toolRotation.First();

                var nextToolType = toolRotation[(currentIndex + 1) % toolRotation.Length];

                if (!HasTool(nextToolType))
                    return GetNextToolInRotation(nextToolType);

                return nextToolType;
            }

            var nextToolType = GetNextToolInRotation(Tool.ToolData.Type);

            // Idle equips at once, UsingTool finishes the current action first, and Stunned keeps
            // the current tool; any other state only logs a warning.
            switch (Pawn.Actions.CurrentState)
            {
                case PawnActions.State.Idle:
                    EquipTool(nextToolType);
                    break;
                case PawnActions.State.UsingTool:
                    Pawn.Actions.FinishCurrentAction();
                    EquipTool(nextToolType);
                    break;
                case PawnActions.State.Stunned:
                    break;
                default:
                    Debug.LogWarning("Unhandled state: " + Pawn.Actions.CurrentState);
                    break;
            }
        }
	}

	private void SpawnTools(System.Action callback)
    {
        if (Pawn == null || Pawn.Data == null)
            return;

        // Each index from 0 to the number of ToolType values minus one is cast to ToolType, so the
        // enum values are taken as running from zero without gaps.
        var toolCount = System.Enum.GetValues(typeof(ToolType)).Length;
        var toolSetupCount = 0;

        // Counts completed slots and fires the callback once all have reported. With three tool
        // types it fires on the third report, whatever order the loads finish in.
        void OnToolSetupFinished()
        {
            toolSetupCount++;
            if (toolSetupCount >= toolCount)
                callback?.Invoke();
        }
        
        for (var i = toolCount - 1; i >= 0; i--)
        {
            var usage = (ToolType)i;

            // With ForceDefaultTools the save is ignored and nothing is unlocked.
            if (Pawn.Data.ForceDefaultTools)
            {
                loadTool(GetDefaultTool(usage));
                continue;
            }

            // A saved tool loads through the repository callback, which may run later. If that
            // load yields no data, the slot falls back to the default tool.
            var save = SaveManager.I.Items.GetToolEquipped(usage);
            if (save != null)
                AssetManager.I.Assets.ToolRepository.LoadToolData(usage, save.Key, (ToolData loadedToolData) =>
                {
                    if (!loadedToolData)
                        loadedToolData = GetDefaultTool(usage);
                    loadTool(loadedToolData);
                });
            else
                loadTool(GetDefaultTool(usage));

            void loadTool(ToolData toolData)
            {
                // A slot with no tool data still reports completion; otherwise the count would
                // never reach the total and the callback would not run.
                if (!toolData)
                {
                    OnToolSetupFinished();
                    return;
                }

                // Unless defaults are forced, the loaded tool is unlocked in the save before it is
                // set up.
                if (!Pawn.Data.ForceDefaultTools)
                    SaveManager.I.Items.UnlockTool(toolData, true);
                SetTool(toolData, _ => OnToolSetupFinished());
            }
        }
    }

    private void SpawnArmors()
    {
        for (var i = System.Enum.GetValues(typeof(ArmorType)).Length - 1; i >= 0; i--)
        {
            var type = (ArmorType)i;

            // Only armor types with a saved entry are loaded; each one is unlocked and set when
            // its data arrives.
            var save = SaveManager.I.Items.GetArmorEquipped(type);
            if (save != null)
                AssetManager.I.Assets.ArmorRepository.LoadArmorData(save.Key, (ArmorData armorData) =>
                {
                    SaveManager.I.Items.UnlockArmor(armorData, false, true, false, false);
                    SetArmor(armorData);
                });
        }
    }

	public override void SetTool(ToolData toolData, System.Action<Tool> callback = null)
	{
		// Appends a refresh of the tool-slot event indexed by the tool's type, so that it runs
		// after any caller-supplied callback whenever the base invokes the callback.
		callback += (_) => EventManager.Events.RefreshTools[(int)toolData.Type].Invoke();

        base.SetTool(toolData, callback);
	}

    public override void EquipTool(ToolType type, bool force = false)
    {
        // An unowned type is replaced by GetAvailableTool's choice, and that replacement is what
        // gets saved below.
        if (!HasTool(type))
            type = GetAvailableTool();

        base.EquipTool(type, force);
        
        // If no tool ended up equipped, nothing is saved or announced.
        if(!Tool)
	        return;
        
        // Saves only when the type changes, so re-equipping the same tool writes nothing.
        if (SaveManager.I.Items.LastEquippedToolType != type)
        {
            SaveManager.I.Items.LastEquippedToolType = type;
            SaveManager.I.Items.Save();
        }
        
        EventManager.Events.OnToolEquipped.Invoke(Tool.ToolData.Type);

        // Each swoosh particle system on the current skin takes the equipped tool's swoosh color.
        foreach (var swooshParticleSystem in _player.Skin.PawnParticles.Swoosh)
        {
            var swooshMain = swooshParticleSystem.main;
            swooshMain.startColor = Tool.ToolData.SwooshColor;
        }
        
        if (Pawn is Player player)
	        player.Actions.FinishCurrentAction();
    }

    public override void UseTool(ToolType type)
    {
        base.UseTool(type);
    }

    public override void EquipArmor(ArmorType type)
    {
        // The armor piece is shown only when the player's skin data allows armor and is hidden
        // otherwise. The toggle is skipped when the piece is missing or the player has no input
        // user.
        if (armors.ContainsKey(type) && _player.User.TryGetTarget(out var inputUser))
        {
            if (AssetManager.I.Assets.GetPlayerSkinData(inputUser.SkinAssetReference).Armor)
                armors[type].Toggle(true, true);
            else
                armors[type].Toggle(false, false);
        }

        // Full health is restored and the event raised whether or not a piece was toggled.
        Pawn.Health.SetFullHealth();
        EventManager.Events.OnArmorEquipped.Invoke(type);
    }

    private void SwitchToSword(InputAction.CallbackContext context)
    {
        // Acts only on the canceled phase, so the switch happens when the action ends rather than
        // when it starts or is performed. The other switch handlers follow the same rule.
        if (context.performed)
            return;
        if (!context.canceled)
            return;
        
        SwitchTool(ToolType.Sword);
    }

    private void SwitchToAxe(InputAction.CallbackContext context)
    {
        if (context.performed)
            return;
        if (!context.canceled)
            return;
        
        SwitchTool(ToolType.Axe);
    }

    private void SwitchToPickaxe(InputAction.CallbackContext context)
    {
        if (context.performed)
            return;
        if (!context.canceled)
            return;
        
        SwitchTool(ToolType.Pickaxe);
    }
    
    private void SwitchTool(ToolType nextToolType)
    {
        // Uses the same guards as SetNextTool, so a direct switch is refused in the same
        // situations as rotation.
        if (_inventoryWasOpened || Pawn.State.CombatBusy || !HasAnyTool())
            return;
        
        _player.Actions.ComboAction = false;
        _player.Actions.AcceptingCombo = false;
        
        // Default
        if (Tool == null && Pawn.Data.ToolsDefault.Length > 0) // Equip default tools if you have none
        {
            // With no tool equipped, the first default tool is equipped instead of the requested
            // type.
            EquipTool(Pawn.Data.ToolsDefault.FirstOrDefault().Type);
            return;
        }
        
        // Applies the same per-state handling as SetNextTool.
        switch (Pawn.Actions.CurrentState)
        {
            case PawnActions.State.Idle:
                EquipTool(nextToolType);
                break;
            case PawnActions.State.UsingTool:
                Pawn.Actions.FinishCurrentAction();
                EquipTool(nextToolType);
                break;
            case PawnActions.State.Stunned:
                break;
            default:
                Debug.LogWarning("Unhandled state: " + Pawn.Actions.CurrentState);
                break;
        }
    }

    private void OnRotateEquippedToolAction(InputAction.CallbackContext context)
    {
        if (context.performed)
            return;

        if (!context.canceled)
            return;

        SetNextTool();
    }
}

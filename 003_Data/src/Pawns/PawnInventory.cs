/*
 * Keeps a pawn's tools and armor pieces, at most one of each type, in two dictionaries, and keeps
 * the pawn's effects and attribute modifiers in step with them. SetTool and SetArmor wait for a
 * prefab through a callback, return any replaced instance of the same type to the pool, spawn and
 * initialize the new one, apply its effects and refill health. EquipTool picks which held tool is
 * active, toggling its visuals and swapping the modifiers stored under a shared tool key, while
 * armor modifiers are stored under each armor type's name. Held tools are updated every frame, and
 * armor is released on death.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Records;

using Sirenix.OdinInspector;

namespace Pawns
{
    using Attributes;

    /// <summary>
    /// Component responsible for managing a pawn's equipment (tools and armor).
    /// 
    /// Handles equipping / unequipping weapons and protective gear, tracking armor types,
    /// applying equipment-specific effects and attribute modifiers, activating visual equipment,
    /// triggering equip/unequip events, and providing methods to check available tools.
    /// </summary>
    [System.Serializable]
    public class PawnInventory : PawnComponent
    {
        /// <summary>
        /// One tool instance per ToolType, replaced by SetTool and emptied only by ClearTools.
        /// </summary>
        protected Dictionary<ToolType, Tool> tools = new Dictionary<ToolType, Tool>();
        protected Dictionary<ArmorType, Armor> armors = new Dictionary<ArmorType, Armor>();

        /// <summary>
        /// True only while Tool refers to an entry of tools; EquipTool and ClearTools set the two
        /// together.
        /// </summary>
        public bool ToolEquipped { get; protected set; }
        public Tool Tool { get; private set; }
        /// <summary>
        /// One attribute group shared by every tool, so removing by this key before adding means
        /// only the equipped tool's modifiers are active at once.
        /// </summary>
        private const string ToolAttributeModifierKey = "Tool";

        public ToolType EquippedToolType
        {
            get
            {
                // With no equipped tool this reports ToolType.None rather than reading through a
                // null Tool.
                if (!Tool)
                {
                    return ToolType.None;
                }

                return Tool.ToolData.Type;
            }
        }

        public Dictionary<ToolType, Tool> Tools => tools;

        public Dictionary<ArmorType, Armor> Armors => armors;

        public UnityEvent OnToolSwitched { get; protected set; } = new UnityEvent();

        public UnityEvent OnArmorSwitched { get; protected set; } = new UnityEvent();

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // Every held tool is updated each frame, not only the equipped one.
            foreach (KeyValuePair<ToolType, Tool> tool in tools)
            {
                tool.Value.OnUpdate(deltaTime);
            }
        }

        public override void OnDeath()
        {
            base.OnDeath();

            // Only armor is released on death; tools stay held.
            ClearArmors();
        }

        public virtual ToolData GetDefaultTool(ToolType type)
        {
            // Sorting by Level descending makes FirstOrDefault return the highest-level default of
            // the type; with default axes of level 1 and 3 it returns the level 3 one, and null if
            // none match.
            return Pawn.Data.ToolsDefault
                .OrderByDescending(x => x.Level)
                .ToArray()
                .FirstOrDefault(tool => tool.Type == type);
        }

        public virtual void SetTool(ToolData toolData, System.Action<Tool> callback = null)
        {
            if (!toolData)
            {
                return;
            }

            // All remaining work runs inside the prefab callback, so the tool may be added after
            // SetTool returns; callers that need the instance should use callback.
            toolData.GetToolPrefab(toolPrefab =>
            {
                // Without a skin set nothing is changed and callback is not invoked.
                if (!Pawn.SkinSet)
                {
                    return;
                }

                // A dictionary holds one entry per key, so this loop visits at most one tool.
                foreach (var pair in tools.Where(toolPair => toolPair.Key == toolData.Type))
                {
                    var currentTool = pair.Value;

                    if (currentTool == null)
                    {
                        continue;
                    }

                    // The same data already held reuses the existing instance, with no respawn and
                    // no health refill.
                    if (currentTool.ToolData == toolData)
                    {
                        callback?.Invoke(currentTool);

                        return;
                    }

                    // A higher-level tool of the same type is kept and the new one is dropped
                    // without invoking callback; holding a level 3 axe, a level 2 axe changes
                    // nothing, while an equal level replaces it.
                    if (currentTool.ToolData.Level > toolData.Level)
                    {
                        return;
                    }

                    if (currentTool.ToolData != null)
                    {
                        Pawn.Effects.Remove(currentTool.ToolData.Effects);
                    }

                    // The old instance goes back to the pool here; its dictionary entry is
                    // overwritten below.
                    PoolManager.Return(currentTool.ToolPrefab, currentTool);

                    break;
                }

                var tool = PoolManager.Spawn(toolPrefab);

                tool.Initialize(Pawn, toolData, toolPrefab);

                if (tools.ContainsKey(tool.ToolData.Type))
                {
                    tools[tool.ToolData.Type] = tool;
                }
                else
                {
                    tools.Add(tool.ToolData.Type, tool);
                }

                var context = new EffectApplicationContext
                {
                    source = Pawn
                };

                Pawn.Effects.Add(tool.ToolData.Effects, context);

                // If the replaced type was the equipped one, clearing the flag keeps EquipTool
                // from returning early or toggling the pooled instance, so the new tool is shown
                // and its modifiers applied.
                if (ToolEquipped && this.Tool.ToolData.Type == toolData.Type)
                {
                    ToolEquipped = false;

                    EquipTool(toolData.Type);
                }

                Pawn.Health.SetFullHealth();

                callback?.Invoke(tool);
            });
        }

        /// <summary>
        /// force makes an already equipped type run again, re-toggling it and reapplying its
        /// modifiers.
        /// </summary>
        public virtual void EquipTool(ToolType type, bool force = false)
        {
            if (ToolEquipped)
            {
                if (this.Tool.ToolData.Type == type && !force)
                {
                    return;
                }

                this.Tool.Toggle(false);
            }

            if (tools.ContainsKey(type))
            {
                ToolEquipped = true;

                this.Tool = tools[type];

                this.Tool.Toggle(true);

                // Removing before adding keeps modifiers from stacking across switches.
                this.Pawn.Attributes.RemoveAll(ToolAttributeModifierKey);
                this.Pawn.Attributes.Add(ToolAttributeModifierKey, this.Tool.ToolData.AttributeModifiers);
            }
            else
            {
                // Asking for a type that is not held leaves no tool equipped, so
                // EquipTool(ToolType.None) unequips.
                ToolEquipped = false;

                this.Tool = null;

                this.Pawn.Attributes.RemoveAll(ToolAttributeModifierKey);
            }

            // Fires on every call past the early return, even when no tool ends up equipped.
            OnToolSwitched.Invoke();
        }

        public virtual void UseTool(ToolType type)
        {
            // Needs an equipped tool, since the animation id is read from Tool.
            this.Pawn.Actions.ExecuteAction(PawnActions.State.UsingTool, 0f, this.Tool.ToolData.ActionAnimationId);
        }

        public virtual bool HasAnyTool()
        {
            return tools.Count > 0;
        }

        /// <summary>
        /// True if any listed type is held; an empty array gives false.
        /// </summary>
        public virtual bool HasTool(ToolType[] types)
        {
            foreach (ToolType toolType in types)
            {
                if (tools.ContainsKey(toolType))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool HasTool(ToolType type)
        {
            return tools.ContainsKey(type);
        }

        public virtual void ClearTools()
        {
            foreach (Tool tool in tools.Values)
            {
                var toolData = tool.ToolData;

                Pawn.Effects.Remove(toolData.Effects);
                // The key is shared by all tools, so repeating this removal per tool is harmless.
                Pawn.Attributes.RemoveAll(ToolAttributeModifierKey);

                PoolManager.Return(tool.ToolPrefab, tool);
            }

            // Reset so a later EquipTool does not toggle an instance already returned to the pool.
            this.ToolEquipped = false;
            this.Tool = null;

            tools.Clear();
        }

        public virtual void SetArmor(ArmorData armorData, System.Action<Armor> callback = null)
        {
            if (!armorData)
            {
                return;
            }

            armorData.GetArmorPrefab(armorPrefab =>
            {
                if (!Pawn.SkinSet)
                {
                    return;
                }

                // Unlike tools, existing armor of the same type is always replaced, whatever its
                // level.
                foreach (var pair in armors.Where(armorPair => armorPair.Key == armorData.Type))
                {
                    var currentArmor = pair.Value;

                    if (currentArmor == null)
                    {
                        continue;
                    }

                    if (currentArmor.ArmorData != null)
                    {
                         Pawn.Effects.Remove(currentArmor.ArmorData.Effects);
                    }

                    PoolManager.Return(currentArmor.ArmorPrefab, currentArmor);

                    break;
                }

                var armor = PoolManager.Spawn(armorPrefab);

                armor.Initialize(Pawn, armorData, armorPrefab);

                if (armors.ContainsKey(armorData.Type))
                {
                    armors[armorData.Type] = armor;
                }
                else
                {
                    armors.Add(armorData.Type, armor);
                }

                var context = new EffectApplicationContext
                {
                    source = Pawn
                };

                Pawn.Effects.Add(armorData.Effects, context);
                // Modifiers are grouped by armor type name, so each slot replaces only its own.
                Pawn.Attributes.RemoveAll(armorData.Type.ToString());
                Pawn.Attributes.Add(armorData.Type.ToString(), armorData.AttributeModifiers);

                // New armor is shown at once; armor has no separate equipped state.
                EquipArmor(armorData.Type);

                OnArmorSwitched.Invoke();

                callback?.Invoke(armor);
            });
        }

        /// <summary>
        /// An unknown type skips the toggle but still refills health.
        /// </summary>
        public virtual void EquipArmor(ArmorType type)
        {
            if (armors.ContainsKey(type))
            {
                armors[type].Toggle(true);
            }

            Pawn.Health.SetFullHealth();
        }

        public virtual void ClearArmors()
        {
            foreach (Armor armor in armors.Values)
            {
                var armorData = armor.ArmorData;

                Pawn.Effects.Remove(armorData.Effects);
                Pawn.Attributes.RemoveAll(armorData.Type.ToString());

                PoolManager.Return(armor.ArmorPrefab, armor);
            }

            armors.Clear();
        }

        /// <summary>
        /// Checks in priority order Universal, Sword, Axe, Pickaxe; holding an axe and a sword
        /// returns Sword.
        /// </summary>
        public ToolType GetAvailableTool()
        {
            if (HasTool(ToolType.Universal))
            {
                return ToolType.Universal;
            }
            else if (HasTool(ToolType.Sword))
            {
                return ToolType.Sword;
            }
            else if (HasTool(ToolType.Axe))
            {
                return ToolType.Axe;
            }
            else if (HasTool(ToolType.Pickaxe))
            {
                return ToolType.Pickaxe;
            }
            
            return ToolType.None;
        }
    }
}

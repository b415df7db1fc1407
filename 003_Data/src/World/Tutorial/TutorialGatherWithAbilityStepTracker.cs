/*
 * A gather step that must be done with the ability. While the step runs, each player's current
 * tool gets an attribute cancelling its own damage, re-added whenever a tool is equipped, and
 * every recorded attribute is removed when the step tracks.
 */
using System.Collections.Generic;
using Pawns.Attributes;
using Data.Tutorial;

namespace World.Tutorial
{
    public class TutorialGatherWithAbilityStepTracker : TutorialGatherStepTracker
    {
        protected override void StartStep(Data.Tutorial.TutorialStepData stepData)
        {
            if (data.RequirementType != RequirementType.Gather)
                return;

            //Make sure we don't count previously gathered resources
            if (SaveManager.I.Resources.GetResourceAmount(data.ResourceTypeToGather) >= data.AmountToGather)
                Track();
            else
            {
                // Tool damage is only cancelled when the step actually has to be played; a
                // requirement that is already met tracks without touching any tools.
                DisableToolDamage();
                EventManager.Events.ResourceCountChanged.AddListener(OnResourceCountChanged);
                EventManager.Events.OnToolEquipped.AddListener(HandleToolEquipped);
            }
        }

        protected void DisableToolDamage()
        {
            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                var tool = player.Inventory.Tool;

                //Don't add attributes for tools that already have attributes
                if (tools.ContainsValue(tool))
                    continue;

                var damageModifier = tool.ToolData.GetAttributeModifier(AttributeModifierType.Damage);
                // Both ends of the tool's damage range are negated, so a tool with 5 to 8 gets a
                // -5 to -8 modifier of the same type and value type.
                var attributeValue = new RangeF(-damageModifier.Value.min, -damageModifier.Value.max);
                var toolAttribute = new AttributeModifier(damageModifier.Type, damageModifier.ValueType, attributeValue);

                // Appending the dictionary size keeps keys unique even when two tools format to
                // the same text.
                var key = $"TutorialGatherWithAbilityStepTracker{tool}{tools.Count}";
                tools.Add(key, tool);
                player.Attributes.Add(key, toolAttribute);
            }
        }

        protected void HandleToolEquipped(ToolType equippedToolType) => DisableToolDamage();

        protected override void OnTrack()
        {
            // Removes the equip listener and restores tool damage before the base call removes the
            // resource listener.
            RemoveListeners();
            EnableToolDamage();

            base.OnTrack();
        }

        protected void RemoveListeners()
            => EventManager.Events.OnToolEquipped.RemoveListener(HandleToolEquipped);

        protected void EnableToolDamage()
        {
            foreach (var key in tools.Keys)
            {
                foreach (var player in LevelManager.I.CurrentLevel.Players)
                    player.Attributes.RemoveAll(key);
            }
        }

        protected override void OnDestroy()
        {
            RemoveListeners();
            base.OnDestroy();
        }

        protected Dictionary<string, Tool> tools = new Dictionary<string, Tool>();
    }
}

/*
 * Ties a booster to one tool type. Its attribute modifiers stay on the player only while that tool
 * type is equipped, which is tracked through the inventory's tool-switched event. Its hit VFX is
 * added to that tool's modifiers under the booster Id whenever the tool type's refresh event
 * fires. Apply stores the player, subscribes to both events and runs both handlers at once; Remove
 * unsubscribes, removes both changes and clears the player.
 */
using Core;
using Data.Repositories.BoosterRepository.Boosters;

namespace Data.Repositories.BoosterRepository.Entities
{
	public class ToolBoosterEntity : BoosterEntity
	{
		private readonly ToolBoosterRecord _record;
		/// <summary>
		/// The player is stored because both event handlers take no parameters.
		/// </summary>
		private Player _player;
		
		public ToolBoosterEntity(ToolBoosterRecord record) : base(record)
		{
			_record = record;
		}

		public override void Apply(Player player)
		{
			_player = player;
			
			_player.Inventory.OnToolSwitched.AddListener(ToolSwitched);
			
			// The refresh event is picked by the int value of the tool type.
			EventManager.Events.RefreshTools[(int)_record.ToolType].AddListener(ApplyToolModifiers);

			// Running both handlers here covers a tool that is already equipped or owned before
			// any event fires.
			ToolSwitched();
			
			ApplyToolModifiers();
		}

		public override void Remove(Player player)
		{
			player.Inventory.OnToolSwitched.RemoveListener(ToolSwitched);
			
			EventManager.Events.RefreshTools[(int)_record.ToolType].RemoveListener(ApplyToolModifiers);
			
			player.Attributes.Remove(Id, _record.AttributeModifiers);
			
			if (player.Inventory.Tools.TryGetValue(_record.ToolType, out Tool tool)) tool.Modifiers.HitVFX.Remove(Id);
			
			base.Remove(player);
			
			_player = null;
		}

		private void ToolSwitched()
		{
			// Switching away from the tool removes the modifiers, and switching back adds them
			// again.
			if (_player.Inventory.EquippedToolType != _record.ToolType)
			{
				_player.Attributes.Remove(Id, _record.AttributeModifiers);
				
				return;
			}
			
			_player.Attributes.Add(Id, _record.AttributeModifiers);
		}

		private void ApplyToolModifiers()
		{
			if (!_player.Inventory.Tools.TryGetValue(_record.ToolType, out Tool tool)) return;

			// The Id check means repeated refreshes add the hit VFX only once.
			if (tool.Modifiers.HitVFX.ContainsKey(Id)) return;
			
			tool.Modifiers.HitVFX.Add(Id, _record.HitVFX);
		}
	}
}

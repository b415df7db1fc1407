/*
 * A per-player inventory screen. Open fills the resource module, hides the HidableContent at once,
 * sets the default selection and registers the back-button listeners. It then sets up the tool and
 * armor items and the control hints, and subscribes a redraw to tool, armor and resource-count
 * events. Close undoes these steps: it restores the HidableContent, removes the listeners,
 * deselects, returns the user to the "Player" action map, plays the backpack sound with false and
 * re-adds the pause listener. OnPairingScreenOpen takes a shorter path: it removes the back-button
 * listeners, closes through the base class and switches the game UI to Gameplay.
 */
using I2.Loc;
using InputManagement;
using UI.Elements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
  public class InventoryScreen : PlayerScreen
  {
    [Space] [SerializeField] InventoryResourceModule inventoryResourceModule;

    [Space] [SerializeField] private ToolItem[] toolItems;

    [SerializeField] private ArmorItemInventory[] armorItems;
    
    [Space] [SerializeField] private Localize navigateText;
    [SerializeField] private Localize closeText;

    public override void Initialize(Player player)
    {
      base.Initialize(player);

      inventoryResourceModule.Initialize();
    }

    public override void Open(bool animate = true)
    {
      // Without this guard a second Open would register every listener twice.
      if (Opened) return;

      base.Open(animate);

      inventoryResourceModule.Setup();

      Player.PlayerCanvas.HidableContent.Hide(false);

      // Unity's bool conversion is false for a null or destroyed object, so no default is set
      // then.
      if (inventoryResourceModule.SelectedItem)
      {
        Player.Controls.SelectionController.SetDefaultSelectable(inventoryResourceModule.SelectedItem.GetComponent<Selectable>());
      }

      // OnBackButton reacts only to the Canceled phase, so the screen closes when the action ends.
      Player.Controls.AddListener("UIButtonDown", OnBackButton, 1);
      Player.Controls.AddListener("UIButtonUp", OnBackButton, 0);

      SetupArmorsToolsPanel();
      SetupControlTexts();

      // Close removes each of these with the same index and handler; otherwise the items would
      // keep refreshing after the screen is closed.
      EventManager.Events.RefreshTools[(int)ToolType.Axe].AddListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshTools[(int)ToolType.Pickaxe].AddListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshTools[(int)ToolType.Sword].AddListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshArmors[(int)ArmorType.Chestplate].AddListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshArmors[(int)ArmorType.Helmet].AddListener(UpdateInventoryPanelItems);
      EventManager.Events.ResourceCountChanged.AddListener(OnResourceCountChanged);
    }

    /// <summary>
    /// The resource type is ignored; any change refills the whole module.
    /// </summary>
    private void OnResourceCountChanged(ResourceType resourceType)
    {
      inventoryResourceModule.Setup();
    }

    public override void Close(bool animate = true)
    {
      Player.PlayerCanvas.HidableContent.Show();

      Player.Controls.RemoveListener("UIButtonDown", OnBackButton, 1);
      Player.Controls.RemoveListener("UIButtonUp", OnBackButton, 0);
      Player.Controls.SelectionController.Deselect();

      // The action map is only switched while the user reference is still alive.
      if (Player.User.TryGetTarget(out var user)) user.SetActionMap("Player");

      base.Close(animate);

      SoundManager.I.BackpackOpen(false);

      Player.PlayerCanvas.PauseModule.AddListener();

      EventManager.Events.RefreshTools[(int)ToolType.Axe].RemoveListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshTools[(int)ToolType.Pickaxe].RemoveListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshTools[(int)ToolType.Sword].RemoveListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshArmors[(int)ArmorType.Chestplate].RemoveListener(UpdateInventoryPanelItems);
      EventManager.Events.RefreshArmors[(int)ArmorType.Helmet].RemoveListener(UpdateInventoryPanelItems);
      EventManager.Events.ResourceCountChanged.RemoveListener(OnResourceCountChanged);
    }

    public void OnPairingScreenOpen()
    {
      Player.Controls.RemoveListener("UIButtonDown", OnBackButton, 1);
      Player.Controls.RemoveListener("UIButtonUp", OnBackButton, 0);
      Player.Controls.SelectionController.Deselect();
      // Calls the base Close directly, so this class's own Close steps do not run here.
      base.Close(true);
      GameUI.I.OpenScreen(GameScreenType.Gameplay);
      
      Player.PlayerCanvas.PauseModule.AddListener();
    }

    private void SetupArmorsToolsPanel()
    {
      foreach (var toolItem in toolItems)
      {
        toolItem.Initialize(Player.Inventory);
      }

      foreach (var armorItem in armorItems)
      {
        armorItem.Initialize(Player.Inventory);
      }
    }

    private void SetupControlTexts()
    {
      if (!Player.User.TryGetTarget(out var user)) return;

      // The prefix is the sprite string plus a space, placed before the localised term; a null
      // sprite string leaves just " ".
      navigateText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "Move") + " ";
      navigateText.SetTerm("navigate");
      closeText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "UIButtonDown") + " ";
      closeText.SetTerm("close");
    }

    private void OnBackButton(InputAction.CallbackContext context)
    {
      if (context.phase != InputActionPhase.Canceled) return;

      Close();
    }

    /// <summary>
    /// Every tool and armor item is redrawn, whichever event fired.
    /// </summary>
    private void UpdateInventoryPanelItems()
    {
      foreach (var toolItem in toolItems)
      {
        toolItem.Refresh();
      }

      foreach (var armorItem in armorItems)
      {
        armorItem.Refresh();
      }
    }
  }
}

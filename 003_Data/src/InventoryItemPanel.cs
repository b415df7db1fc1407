/*
 * Drives the HUD panel that shows the player's currently equipped tool. Initialize subscribes
 * RefreshTools to the tool-equipped event, and OnDestroy removes that listener. Setup binds the
 * panel to a player, initializes every ToolItem with that player's inventory, and sets the first
 * visibility. RefreshTools shows only the item matching the equipped tool and updates per-tool
 * indicators, which are looked up by their position in PlayerInventory.toolRotation. The controls
 * hint shows the input sprite for "ButtonUp" and is visible only when both Axe and Pickaxe are
 * owned.
 */
using InputManagement;
using VALLALIO.UI.Elements;
using UI.Elements;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryItemPanel : MonoBehaviour
{
    [SerializeField] private ToolItem[] toolItems;
    /// <summary>
    /// Indexed by each tool's position in PlayerInventory.toolRotation, not by the order of
    /// toolItems.
    /// </summary>
    [SerializeField] private InventoryToolIndicator[] toolIndicators;
    [SerializeField] private GameObject toolIndicatorHolder;
    [SerializeField] private TextMeshProUGUI controlsText;
    [SerializeField] private Image background;
    private Player _player;
    private PlayerInventory _playerInventory;

    public void Initialize()
    {
        EventManager.Events.OnToolEquipped.AddListener(RefreshTools);
    }
    public void Setup(Player player)
        {
            _player = player;
            _playerInventory = player.Inventory;

            foreach (var toolItem in toolItems)
            {
                toolItem.Initialize(_playerInventory);
            }

            // The user is held by a weak reference. If it is gone, the tool items are already
            // initialized, but the holder, background and hint stay as they were.
            if (_player.User.TryGetTarget(out var user) == false)
            {
                return;
            }
            
            var hasTools = _playerInventory.HasAnyTool();
            toolIndicatorHolder.SetActive(hasTools);
            background.enabled = hasTools;
            controlsText.enabled = HasMoreThanOneTool();
            // Rebuilt on every refresh through UpdateControlsText so that it follows the user's
            // current input device.
            controlsText.text = InputSpriteHandler.GetSpriteString(user, "ButtonUp");
        }

        public void UpdateControlsText()
        {
            if (_player.User.TryGetTarget(out var user) == false)
            {
                return;
            }
            
            controlsText.text = InputSpriteHandler.GetSpriteString(user, "ButtonUp");
        }
        
        public void SwitchToolButton()
        {
            if (_player.User.TryGetTarget(out var user) == false)
            {
                return;
            }

            // Only keyboard users cycle tools through this button.
            if (user.PCDeviceType != PCDeviceType.Keyboard) 
                return;

            _player.Inventory.SetNextTool();
        }

        /// <summary>
        /// Adapter for the event's signature; the equipped tool type is ignored and a full refresh
        /// is done.
        /// </summary>
        [CalledByEvent]
        public void RefreshTools(ToolType equippedToolType)
        {
            RefreshTools();
        }

        private bool HasMoreThanOneTool()
        {
            // "More than one" means exactly these two tool types are both owned.
            return _playerInventory.HasTool(ToolType.Axe) && _playerInventory.HasTool(ToolType.Pickaxe);
        }

        private void OnDestroy()
        {
            EventManager.Events.OnToolEquipped.RemoveListener(RefreshTools);
        }

        private void RefreshTools()
        {
           UpdateControlsText();
           // ShouldShowTool may switch the hint off again below when no tool is equipped.
           controlsText.enabled = HasMoreThanOneTool();
            
            //Activate UI Tools
            foreach (var item in toolItems)
            {
                var show = ShouldShowTool(item);
                var hasTool = _playerInventory.HasTool(item.ToolType);
                //show ui item
                if (show)
                {
                    item.gameObject.SetActive(true);
                    // The holder and background are only ever switched on here, never off.
                    toolIndicatorHolder.SetActive(true);
                    background.enabled = true; 
                }
                else
                {
                    item.gameObject.SetActive(false);
                    // Hidden items are moved to the front of the sibling list so the shown item
                    // comes after them in layout order.
                    item.transform.SetAsFirstSibling();
                }
                

                // Indicators are optional, and when the array is empty only the items themselves
                // are updated.
                if (toolIndicators.IsNullOrEmpty() == false)
                {
                    //Update Indicator
                    var index = System.Array.IndexOf(PlayerInventory.toolRotation, item.ToolType);
                    var indicator = toolIndicators[index];
                    
                    if(indicator == null)
                        continue;
                    
                    // An indicator appears for each owned tool, and Toggle(show) marks the
                    // equipped one.
                    indicator.gameObject.SetActive(hasTool);
                    indicator.Toggle(show);
                }
            }
        }
        
        private bool ShouldShowTool(ToolItem toolItem)
        {
            if (_playerInventory.ToolEquipped)
            {
                return toolItem.ToolType == _playerInventory.Tool.ToolData.Type;
            }

            // Side effect: with nothing equipped, the controls hint is hidden here as well as
            // every item.
            controlsText.enabled = false;
            return false;
        }
    }

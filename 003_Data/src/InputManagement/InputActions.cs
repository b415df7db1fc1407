/*
 * Defines the string names of input actions and action maps, plus a table that turns an action
 * name and a PC device type into a sprite name for that input. Every action constant's value
 * equals its identifier, so the same strings serve as names in code and as keys into
 * PCSpriteStrings. A caller indexes the outer dictionary with an action name, then the inner one
 * with a PCDeviceType, to get a sprite name. The table is built once, when the class is first
 * touched, and no code here writes to it afterwards. Nothing here checks that every action
 * constant has a table entry.
 */
using System.Collections.Generic;

namespace InputManagement
{
    /// <summary>
    /// Static holder with no instances; its only state is the PCSpriteStrings table, which the
    /// type's static initializer creates before first use. If that initializer throws, for instance
    /// on a duplicate key, every later access to the class throws TypeInitializationException
    /// instead.
    /// </summary>
    public static class InputActions
    {
        /// <summary>
        /// Also used as a sprite name: the gamepad entries for View, Map and UIView all hold this
        /// constant's value. Editing the string here therefore changes both a lookup key and what
        /// those entries return.
        /// </summary>
        public const string View = "View";
        /// <summary>
        /// Its value doubles as the gamepad sprite name in the Menu and UIMenu entries, so changing
        /// the string moves both the key and those results.
        /// </summary>
        public const string Menu = "Menu";
        /// <summary>
        /// Keyboard shows "KeyWASD" and all gamepads show "LS". UIMove carries the same pair, while
        /// UIFishing keeps "KeyWASD" but switches gamepads to "Dpad".
        /// </summary>
        public const string Move = "Move";
        /// <summary>
        /// Look and UILook share one mapping: "MouseButtonRight" on keyboard and "RS" on gamepads.
        /// </summary>
        public const string Look = "Look";
        /// <summary>
        /// MoveToggle maps to "KeyShift" and "RSB", and LookToggle to "Keyboard3" and "LSB". The
        /// UI-prefixed toggles copy these pairs exactly.
        /// </summary>
        public const string MoveToggle = "MoveToggle";
        public const string LookToggle = "LookToggle";
        /// <summary>
        /// Up through Right are keys and also gamepad sprite names. Inventory returns Up's value,
        /// BoosterCards returns Down's, and each direction's own gamepad entry returns itself.
        /// Their keyboard entries all hold "Keyboard3", unlike the UI directions.
        /// </summary>
        public const string Up = "Up";
        public const string Down = "Down";
        public const string Left = "Left";
        public const string Right = "Right";
        /// <summary>
        /// ButtonUp, UIButtonUp and SwitchTool have identical entries, "KeyTab" and "BUp". A change
        /// meant for one must be copied to the others by hand.
        /// </summary>
        public const string ButtonUp = "ButtonUp";
        /// <summary>
        /// The three tool-switch actions, like InventoryHold and Point, have no PCSpriteStrings
        /// entry. Indexing the table with them throws KeyNotFoundException, while TryGetValue
        /// returns false.
        /// </summary>
        public const string SwitchPickaxe = "SwitchPickaxe";
        public const string SwitchSword = "SwitchSword";
        public const string SwitchAxe = "SwitchAxe";
        /// <summary>
        /// Map's keyboard sprite is "KeyM", but its gamepad entries reuse View's value, so on a
        /// gamepad Map and View resolve to the same sprite name.
        /// </summary>
        public const string Map = "Map";
        /// <summary>
        /// Inventory reads "KeyI" on keyboard and Up's value on gamepads.
        /// </summary>
        public const string Inventory = "Inventory";
        /// <summary>
        /// InventoryHold is a different string from Inventory, so it does not pick up Inventory's
        /// sprite entry; it has none of its own.
        /// </summary>
        public const string InventoryHold = "InventoryHold";
        /// <summary>
        /// BoosterCards gives "KeyC" for keyboard and Down's value for gamepads, the same gamepad
        /// result as UIDown.
        /// </summary>
        public const string BoosterCards = "BoosterCards";
        public const string SwitchTool = "SwitchTool";
        /// <summary>
        /// Face-button actions: each has a UI twin with the same entries. Submit and Cancel repeat
        /// the ButtonRight and ButtonDown pairs respectively.
        /// </summary>
        public const string ButtonRight = "ButtonRight";
        public const string ButtonDown = "ButtonDown";
        public const string ButtonLeft = "ButtonLeft";
        /// <summary>
        /// Shoulders map to "KeyQ"/"L" and "KeyE"/"R". Triggers map to "Keyboard3" with "L2" or
        /// "R2". The UI versions repeat these values.
        /// </summary>
        public const string LeftShoulder = "LeftShoulder";
        public const string RightShoulder = "RightShoulder";
        public const string LeftTrigger = "LeftTrigger";
        public const string RightTrigger = "RightTrigger";
        /// <summary>
        /// Scroll and UIScroll resolve to "MouseButtonMiddle" on keyboard and "RSUpDown" on
        /// gamepads.
        /// </summary>
        public const string Scroll = "Scroll";
        /// <summary>
        /// NavigateHorizontal has no UI twin; it maps to "KeyAD" and "LSLeftRight".
        /// </summary>
        public const string NavigateHorizontal = "NavigateHorizontal";
        /// <summary>
        /// Attack shares its gamepad sprite "BLeft" with ButtonLeft but uses "MouseButtonLeft" on
        /// keyboard. ChargeAttack takes ButtonLeft's keyboard key "KeySpace" and ButtonDown's
        /// gamepad sprite "BRight".
        /// </summary>
        public const string Attack = "Attack";
        public const string ChargeAttack = "ChargeAttack";
        /// <summary>
        /// Enter shows "KeyEnter" on keyboard and the same "BDown" gamepad sprite as ButtonRight
        /// and Submit.
        /// </summary>
        public const string Enter = "Enter";
        /// <summary>
        /// Point has no sprite entry, so a lookup for it must go through TryGetValue or ContainsKey
        /// rather than the indexer.
        /// </summary>
        public const string Point = "Point";

        /// <summary>
        /// UI-prefixed copies of the player actions. Most share their counterpart's entries, but
        /// UIUp to UIRight use "KeyW", "KeyS", "KeyA" and "KeyD" on keyboard, where Up to Right all
        /// use "Keyboard3".
        /// </summary>
        public const string UIView = "UIView";
        public const string UIMenu = "UIMenu";
        public const string UIMove = "UIMove";
        public const string UILook = "UILook";
        public const string UIMoveToggle = "UIMoveToggle";
        public const string UILookToggle = "UILookToggle";
        /// <summary>
        /// Gamepad entries for UIUp through UIRight return the plain Up to Right values, so on
        /// gamepads they match the non-UI directions.
        /// </summary>
        public const string UIUp = "UIUp";
        public const string UIDown = "UIDown";
        public const string UILeft = "UILeft";
        public const string UIRight = "UIRight";
        public const string UIButtonUp = "UIButtonUp";
        public const string UIButtonRight = "UIButtonRight";
        public const string UIButtonDown = "UIButtonDown";
        public const string UIButtonLeft = "UIButtonLeft";
        public const string UILeftShoulder = "UILeftShoulder";
        public const string UIRightShoulder = "UIRightShoulder";
        public const string UILeftTrigger = "UILeftTrigger";
        public const string UIRightTrigger = "UIRightTrigger";
        public const string UIScroll = "UIScroll";
        /// <summary>
        /// UIMap and UIBoosterCards, unlike Map and BoosterCards, have no entry in PCSpriteStrings.
        /// </summary>
        public const string UIMap = "UIMap";
        public const string UIBoosterCards = "UIBoosterCards";
        /// <summary>
        /// Submit and Cancel carry no UI prefix even though they sit with the UI actions. Their
        /// values are still distinct from every other key, which the table's initializer requires.
        /// </summary>
        public const string Submit = "Submit";
        public const string Cancel = "Cancel";
        /// <summary>
        /// UIFishing uses "KeyWASD" like Move but "Dpad" on gamepads. UIFishMenu uses "KeyEsc" and
        /// "BRight", the same pair as Cancel.
        /// </summary>
        public const string UIFishing = "UIFishing";
        public const string UIFishMenu = "UIFishMenu";

        /// <summary>
        /// Navigate has no table entry and is a different string from NavigateHorizontal, so it
        /// does not share that action's sprites.
        /// </summary>
        public const string Navigate = "Navigate";

        /// <summary>
        /// Action map names. Unlike the action constants, their values differ from their
        /// identifiers (UIActionMapName is "UI"), so they are not interchangeable with the action
        /// strings and are not keys of PCSpriteStrings.
        /// </summary>
        public const string UIActionMapName = "UI";
        public const string PlayerActionMapName = "Player";
        public const string FishingActionMapName = "Fishing";
        /// <summary>
        /// Being const, all these strings are copied into the calling code at compile time. Code
        /// built against an older value keeps that value until it is rebuilt.
        /// </summary>
        public const string RedeemActionMapName = "Redeem";
        
        /// <summary>
        /// Outer key is an action name, inner key a PCDeviceType, value a sprite name. Lookups use
        /// the default ordinal, case-sensitive string comparer, so keys must match the constants
        /// exactly. Each inner dictionary lists all four device types, and the three gamepad types
        /// always hold the same value; for example, PCSpriteStrings[Move][PCDeviceType.PSGamepad]
        /// gives "LS". The collection initializer calls Add, so a repeated key throws during static
        /// initialization. Readonly only stops the field from being reassigned; it does not stop
        /// entries from being added or changed.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<PCDeviceType, string>> PCSpriteStrings = new()
        {
            {
                View, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, View },
                    { PCDeviceType.PSGamepad, View },
                    { PCDeviceType.GenericGamepad, View },
                }
            },
            {
                Menu, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, Menu },
                    { PCDeviceType.PSGamepad, Menu },
                    { PCDeviceType.GenericGamepad, Menu },
                }
            },
            {
                Move, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyWASD" },
                    { PCDeviceType.XBoxGamepad, "LS" },
                    { PCDeviceType.PSGamepad, "LS" },
                    { PCDeviceType.GenericGamepad, "LS" },
                }
            },
            {
                UIFishing, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyWASD" },
                    { PCDeviceType.XBoxGamepad, "Dpad" },
                    { PCDeviceType.PSGamepad, "Dpad" },
                    { PCDeviceType.GenericGamepad, "Dpad" },
                }
            },
            {
                Look, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "MouseButtonRight" },
                    { PCDeviceType.XBoxGamepad, "RS" },
                    { PCDeviceType.PSGamepad, "RS" },
                    { PCDeviceType.GenericGamepad, "RS" },
                }
            },
            {
                MoveToggle, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyShift" },
                    { PCDeviceType.XBoxGamepad, "RSB" },
                    { PCDeviceType.PSGamepad, "RSB" },
                    { PCDeviceType.GenericGamepad, "RSB" },
                }
            },
            {
                LookToggle, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "LSB" },
                    { PCDeviceType.PSGamepad, "LSB" },
                    { PCDeviceType.GenericGamepad, "LSB" },
                }
            },
            {
                Up, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, Up },
                    { PCDeviceType.PSGamepad, Up },
                    { PCDeviceType.GenericGamepad, Up },
                }
            },
            {
                Down, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, Down },
                    { PCDeviceType.PSGamepad, Down },
                    { PCDeviceType.GenericGamepad, Down },
                }
            },
            {
                Left, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, Left },
                    { PCDeviceType.PSGamepad, Left },
                    { PCDeviceType.GenericGamepad, Left },
                }
            },
            {
                Right, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, Right },
                    { PCDeviceType.PSGamepad, Right },
                    { PCDeviceType.GenericGamepad, Right },
                }
            },
            {
                ButtonRight, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyF" },
                    { PCDeviceType.XBoxGamepad, "BDown" },
                    { PCDeviceType.PSGamepad, "BDown" },
                    { PCDeviceType.GenericGamepad, "BDown" },
                }
            },
            {
                ButtonDown, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, "BRight" },
                    { PCDeviceType.PSGamepad, "BRight" },
                    { PCDeviceType.GenericGamepad, "BRight" },
                }
            },
            {
                ButtonLeft, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeySpace" },
                    { PCDeviceType.XBoxGamepad, "BLeft" },
                    { PCDeviceType.PSGamepad, "BLeft" },
                    { PCDeviceType.GenericGamepad, "BLeft" },
                }
            },
            {
                ButtonUp, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyTab" },
                    { PCDeviceType.XBoxGamepad, "BUp" },
                    { PCDeviceType.PSGamepad, "BUp" },
                    { PCDeviceType.GenericGamepad, "BUp" },
                }
            },
            {
                LeftShoulder, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyQ" },
                    { PCDeviceType.XBoxGamepad, "L" },
                    { PCDeviceType.PSGamepad, "L" },
                    { PCDeviceType.GenericGamepad, "L" },
                }
            },
            {
                RightShoulder, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyE" },
                    { PCDeviceType.XBoxGamepad, "R" },
                    { PCDeviceType.PSGamepad, "R" },
                    { PCDeviceType.GenericGamepad, "R" },
                }
            },
            {
                LeftTrigger, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "L2" },
                    { PCDeviceType.PSGamepad, "L2" },
                    { PCDeviceType.GenericGamepad, "L2" },
                }
            },
            {
                RightTrigger, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "R2" },
                    { PCDeviceType.PSGamepad, "R2" },
                    { PCDeviceType.GenericGamepad, "R2" },
                }
            },
            {
                Scroll, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "MouseButtonMiddle" },
                    { PCDeviceType.XBoxGamepad, "RSUpDown" },
                    { PCDeviceType.PSGamepad, "RSUpDown" },
                    { PCDeviceType.GenericGamepad, "RSUpDown" },
                }
            },
            {
                NavigateHorizontal, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyAD" },
                    { PCDeviceType.XBoxGamepad, "LSLeftRight" },
                    { PCDeviceType.PSGamepad, "LSLeftRight" },
                    { PCDeviceType.GenericGamepad, "LSLeftRight" },
                }
            },
            {
                Attack, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "MouseButtonLeft" },
                    { PCDeviceType.XBoxGamepad, "BLeft" },
                    { PCDeviceType.PSGamepad, "BLeft" },
                    { PCDeviceType.GenericGamepad, "BLeft" },
                }
            },
            {
                ChargeAttack, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeySpace" },
                    { PCDeviceType.XBoxGamepad, "BRight" },
                    { PCDeviceType.PSGamepad, "BRight" },
                    { PCDeviceType.GenericGamepad, "BRight" },
                }
            },
            {
                Enter, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEnter" },
                    { PCDeviceType.XBoxGamepad, "BDown" },
                    { PCDeviceType.PSGamepad, "BDown" },
                    { PCDeviceType.GenericGamepad, "BDown" },
                }
            },
            {
                BoosterCards, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyC" },
                    { PCDeviceType.XBoxGamepad, Down },
                    { PCDeviceType.PSGamepad, Down },
                    { PCDeviceType.GenericGamepad, Down },
                }
            },
            {
                Map, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyM" },
                    { PCDeviceType.XBoxGamepad, View },
                    { PCDeviceType.PSGamepad, View },
                    { PCDeviceType.GenericGamepad, View },
                }
            },
            {
                Inventory, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyI" },
                    { PCDeviceType.XBoxGamepad, Up },
                    { PCDeviceType.PSGamepad, Up },
                    { PCDeviceType.GenericGamepad, Up },
                }
            },
            {
                UIView, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, View },
                    { PCDeviceType.PSGamepad, View },
                    { PCDeviceType.GenericGamepad, View },
                }
            },
            {
                UIMenu, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, Menu },
                    { PCDeviceType.PSGamepad, Menu },
                    { PCDeviceType.GenericGamepad, Menu },
                }
            },
            {
                UIFishMenu, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, "BRight" },
                    { PCDeviceType.PSGamepad, "BRight" },
                    { PCDeviceType.GenericGamepad, "BRight" },
                }
            },
            {
                UIMove, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyWASD" },
                    { PCDeviceType.XBoxGamepad, "LS" },
                    { PCDeviceType.PSGamepad, "LS" },
                    { PCDeviceType.GenericGamepad, "LS" },
                }
            },
            {
                UILook, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "MouseButtonRight" },
                    { PCDeviceType.XBoxGamepad, "RS" },
                    { PCDeviceType.PSGamepad, "RS" },
                    { PCDeviceType.GenericGamepad, "RS" },
                }
            },
            {
                UIMoveToggle, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyShift" },
                    { PCDeviceType.XBoxGamepad, "RSB" },
                    { PCDeviceType.PSGamepad, "RSB" },
                    { PCDeviceType.GenericGamepad, "RSB" },
                }
            },
            {
                UILookToggle, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "LSB" },
                    { PCDeviceType.PSGamepad, "LSB" },
                    { PCDeviceType.GenericGamepad, "LSB" },
                }
            },
            {
                UIUp, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyW" },
                    { PCDeviceType.XBoxGamepad, Up },
                    { PCDeviceType.PSGamepad, Up },
                    { PCDeviceType.GenericGamepad, Up },
                }
            },
            {
                UIDown, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyS" },
                    { PCDeviceType.XBoxGamepad, Down },
                    { PCDeviceType.PSGamepad, Down },
                    { PCDeviceType.GenericGamepad, Down },
                }
            },
            {
                UILeft, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyA" },
                    { PCDeviceType.XBoxGamepad, Left },
                    { PCDeviceType.PSGamepad, Left },
                    { PCDeviceType.GenericGamepad, Left },
                }
            },
            {
                UIRight, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyD" },
                    { PCDeviceType.XBoxGamepad, Right },
                    { PCDeviceType.PSGamepad, Right },
                    { PCDeviceType.GenericGamepad, Right },
                }
            },
            {
                UIButtonRight, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyF" },
                    { PCDeviceType.XBoxGamepad, "BDown" },
                    { PCDeviceType.PSGamepad, "BDown" },
                    { PCDeviceType.GenericGamepad, "BDown" },
                }
            },
            {
                UIButtonDown, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, "BRight" },
                    { PCDeviceType.PSGamepad, "BRight" },
                    { PCDeviceType.GenericGamepad, "BRight" },
                }
            },
            {
                UIButtonLeft, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeySpace" },
                    { PCDeviceType.XBoxGamepad, "BLeft" },
                    { PCDeviceType.PSGamepad, "BLeft" },
                    { PCDeviceType.GenericGamepad, "BLeft" },
                }
            },
            {
                UIButtonUp, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyTab" },
                    { PCDeviceType.XBoxGamepad, "BUp" },
                    { PCDeviceType.PSGamepad, "BUp" },
                    { PCDeviceType.GenericGamepad, "BUp" },
                }
            },
            {
                UILeftShoulder, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyQ" },
                    { PCDeviceType.XBoxGamepad, "L" },
                    { PCDeviceType.PSGamepad, "L" },
                    { PCDeviceType.GenericGamepad, "L" },
                }
            },
            {
                UIRightShoulder, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyE" },
                    { PCDeviceType.XBoxGamepad, "R" },
                    { PCDeviceType.PSGamepad, "R" },
                    { PCDeviceType.GenericGamepad, "R" },
                }
            },
            {
                UILeftTrigger, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "L2" },
                    { PCDeviceType.PSGamepad, "L2" },
                    { PCDeviceType.GenericGamepad, "L2" },
                }
            },
            {
                UIRightTrigger, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "Keyboard3" },
                    { PCDeviceType.XBoxGamepad, "R2" },
                    { PCDeviceType.PSGamepad, "R2" },
                    { PCDeviceType.GenericGamepad, "R2" },
                }
            },
            {
                UIScroll, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "MouseButtonMiddle" },
                    { PCDeviceType.XBoxGamepad, "RSUpDown" },
                    { PCDeviceType.PSGamepad, "RSUpDown" },
                    { PCDeviceType.GenericGamepad, "RSUpDown" },
                }
            },
            {
                Submit, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyF" },
                    { PCDeviceType.XBoxGamepad, "BDown" },
                    { PCDeviceType.PSGamepad, "BDown" },
                    { PCDeviceType.GenericGamepad, "BDown" },
                }
            },
            {
                Cancel, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyEsc" },
                    { PCDeviceType.XBoxGamepad, "BRight" },
                    { PCDeviceType.PSGamepad, "BRight" },
                    { PCDeviceType.GenericGamepad, "BRight" },
                }
            },
            {
                SwitchTool, new Dictionary<PCDeviceType, string>
                {
                    { PCDeviceType.Keyboard, "KeyTab" },
                    { PCDeviceType.XBoxGamepad, "BUp" },
                    { PCDeviceType.PSGamepad, "BUp" },
                    { PCDeviceType.GenericGamepad, "BUp" },
                }
            }
        };
    }
}

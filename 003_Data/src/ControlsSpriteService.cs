/*
 * Builds rich-text sprite tags that show the on-screen glyph for an input action on the player's
 * current PC device. The static InputSpriteHandler forwards every call to one shared
 * PCControlsSpriteService. Each service method first picks a device type, and a debug profile
 * override beats the user's own device. It then fills in a default config when none is given and
 * joins the opening tag, the action's sprite name and the closing tag into one format string.
 * Finally it writes the device's sprite sheet name into Args[5] and lets string.Format fill the
 * six placeholders from InputSpriteConfig.Args.
 */
using System.Collections.Generic;

public static class InputSpriteHandler
{
    private static readonly PCControlsSpriteService ControlsSpriteService = new();

    public static string GetSpriteStringForAllPlayers(string inputAction, InputSpriteConfig config = default) =>
        ControlsSpriteService.GetSpriteStringForAllPlayers(inputAction, config);

    public static string GetSpriteString(InputManagement.InputUser user, string inputAction, InputSpriteConfig config = default) =>
        ControlsSpriteService.GetSpriteString(user, inputAction, config);

    public static string GetSpriteString(int deviceType, string inputAction, InputSpriteConfig config = default) =>
        ControlsSpriteService.GetSpriteString(deviceType, inputAction, config);
}

public class PCControlsSpriteService : IControlsSpriteService
{
    /// <summary>
    /// Maps each device type to the sprite asset that holds its button art; a device type missing
    /// here throws KeyNotFoundException when the tag is built.
    /// </summary>
    private readonly Dictionary<InputManagement.PCDeviceType, string> _pcSpriteAssetNames = new()
    {
        { InputManagement.PCDeviceType.Keyboard, "ButtonsKeyboardAndMouseSheetUI" },
        { InputManagement.PCDeviceType.XBoxGamepad, "ButtonsXboxSheetUI" },
        { InputManagement.PCDeviceType.PSGamepad, "ButtonsPlayStationSheetUI" },
        { InputManagement.PCDeviceType.GenericGamepad, "ButtonsUniversalSheetUI" }
    };

    /// <summary>
    /// Format placeholders index into InputSpriteConfig.Args: {1} and {3} open size and voffset,
    /// {5} is the asset name, {0} adds the colour; the action's sprite name is spliced in as format
    /// text, so it must not contain braces.
    /// </summary>
    private const string PCOpeningTag = "{1}{3}<sprite=\"{5}\"{0} name=\"";
    private const string PCClosingTag = "\">{4}{2}";

    public string GetSpriteStringForAllPlayers(string inputAction, InputSpriteConfig config = default)
    {
        // A default InputSpriteConfig has a null Args array, so a null or empty Args is swapped
        // for the amber, 170%, -0.19em style.
        if (config.Args == null || config.Args.Length == 0)
        {
            config = new InputSpriteConfig("#ffbf00", "170", "-0.19"); 
        }

        // The main player is tried first; its user is held by a weak reference and may already be
        // gone.
        if (LevelManager.I.CurrentLevel.MainPlayer.User.TryGetTarget(out InputManagement.InputUser user))
        {
            return GetSpriteString(user, inputAction, config);
        }

        // Fallback: the first player whose user is still alive supplies the device; if none is
        // alive the result is an empty string.
        foreach (var player in LevelManager.I.CurrentLevel.Players)
        {
            if (player.User.TryGetTarget(out user))
            {
                var deviceType = DebugManager.I.Profile.OverrideDeviceType
                    ? DebugManager.I.Profile.PCDeviceType
                    : user.PCDeviceType;

                var tag = PCOpeningTag + InputManagement.InputActions.PCSpriteStrings[inputAction][deviceType] + PCClosingTag;
                // Args[5] is overwritten on every call, so the asset name always matches the
                // device type chosen here.
                config.Args[5] = _pcSpriteAssetNames[deviceType];
                // With the default config and a keyboard this gives
                // <size=170%><voffset=-0.19em><sprite="ButtonsKeyboardAndMouseSheetUI"
                // color=#ffbf00 name="…"></voffset></size>.
                return string.Format(tag, config.Args);
            }
        }

        return string.Empty;
    }

    public string GetSpriteString(InputManagement.InputUser user, string inputAction, InputSpriteConfig config = default)
    {
        // A null user yields an empty string before any lookup is made.
        if (user == null) return string.Empty;
        var deviceType = DebugManager.I.Profile.OverrideDeviceType
            ? DebugManager.I.Profile.PCDeviceType
            : user.PCDeviceType;

        if (config.Args == null || config.Args.Length == 0)
        {
            config = new InputSpriteConfig("#ffbf00", "170", "-0.19");
        }

        var fullTag = PCOpeningTag + InputManagement.InputActions.PCSpriteStrings[inputAction][deviceType] + PCClosingTag;
        config.Args[5] = _pcSpriteAssetNames[deviceType];
        return string.Format(fullTag, config.Args);
    }

    public string GetSpriteString(int deviceType, string inputAction, InputSpriteConfig config = default)
    {
        // The int is cast to the enum without a range check, so a value with no entry throws on
        // the dictionary lookups below.
        var deviceTypeEnum = (InputManagement.PCDeviceType)(DebugManager.I.Profile.OverrideDeviceType
            ? (int)DebugManager.I.Profile.PCDeviceType
            : deviceType);

        if (config.Args == null || config.Args.Length == 0)
        {
            config = new InputSpriteConfig("#ffbf00", "170", "-0.19");
        }

        var fullTag = PCOpeningTag + InputManagement.InputActions.PCSpriteStrings[inputAction][deviceTypeEnum] + PCClosingTag;
        config.Args[5] = _pcSpriteAssetNames[deviceTypeEnum];
        return string.Format(fullTag, config.Args);
    }
}

/// <summary>
/// Holds the six string.Format arguments for the sprite tag; an empty or null colour, size or
/// offset leaves its tags out.
/// </summary>
public readonly struct InputSpriteConfig
{
    public readonly object[] Args;

    public InputSpriteConfig(string color = "#ffbf00", string size = "170", string offset = "-0.19")
    {
        // Index order is fixed by PCOpeningTag and PCClosingTag: 0 colour, 1 and 2 size open and
        // close, 3 and 4 voffset open and close, 5 asset name.
        Args = new object[6];
        Args[0] = string.IsNullOrEmpty(color) ? "" : " color=" + color;
        Args[1] = string.IsNullOrEmpty(size) ? "" : "<size=" + size + "%>";
        Args[2] = string.IsNullOrEmpty(size) ? "" : "</size>";
        Args[3] = string.IsNullOrEmpty(offset) ? "" : "<voffset=" + offset + "em>";
        Args[4] = string.IsNullOrEmpty(offset) ? "" : "</voffset>";
        Args[5] = "";
    }
}

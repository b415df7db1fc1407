/// <summary>
/// Builds the rich-text sprite tags that show an input action's button for a device.
/// </summary>
public interface IControlsSpriteService
{
    /// <summary>
    /// For the main player's device, else the first player that still has a user.
    /// </summary>
    string GetSpriteStringForAllPlayers(string inputAction, InputSpriteConfig config = default);

    string GetSpriteString(InputManagement.InputUser user, string inputAction, InputSpriteConfig config = default);

    /// <summary>
    /// deviceType is a PCDeviceType value as an int.
    /// </summary>
    string GetSpriteString(int deviceType, string inputAction, InputSpriteConfig config = default);
}

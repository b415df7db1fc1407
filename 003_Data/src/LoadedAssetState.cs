/// <summary>
/// None is the zero value and stands for a key that was never requested or has been released.
/// </summary>
public enum LoadedAssetState
{
    None,
    Loading,
    Done
}

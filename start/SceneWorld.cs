// The world's data that AssetData names for its level content: the plainest each job needs, no art.
namespace Start
{
    public static partial class Boot
    {
        /// <summary>The outlined world pop-up a resource shows its gatherer when the tool is wrong or of too low a level.</summary>
        static void SceneWorld(AssetData data)
        {
            Set(data, "infoPopupWorldOutline", InfoPopupPrefab("InfoPopupWorldOutline", InfoPopup.AnimationType.World));
        }
    }
}

// The world's data that AssetData names for its level content: the plainest each job needs, no art.
using UnityEngine.AddressableAssets;

namespace Start
{
    public static partial class Boot
    {
        /// <summary>
        /// The outlined world pop-up a resource shows its gatherer when the tool is wrong or of too low a level, and the
        /// movable objects' billboard controller with its UI prefab.
        /// </summary>
        static void SceneWorld(AssetData data)
        {
            Set(data, "infoPopupWorldOutline", InfoPopupPrefab("InfoPopupWorldOutline", InfoPopup.AnimationType.World));
            var movable = Prefab(nameof(MovableObjectBillboardController), typeof(MovableObjectBillboardController)).GetComponent<MovableObjectBillboardController>();
            Set(movable, "assetReference", new AssetReference(BillboardUIPrefab<MovableObjectUI>("localization").name));
            Set(data, "movableObjectBillboardController", movable);
        }
    }
}

using UnityEngine;

namespace UI.Elements
{
    /// <summary>
    /// Checks a typed code against the skin redeem catalog and unlocks the skin it names. Only
    /// codes listed in the catalog are accepted, matched exactly as the catalog does.
    /// </summary>
    public class RedeemSkinCode : MonoBehaviour
    {
        public enum SkinRedeemType
        {
            Success,
            AlreadyUnlocked,
            CodeInvalid
        }

        [SerializeField] private SkinRedeemCatalogRecord catalog;

        public SkinRedeemType Redeem(string code)
        {
            if (string.IsNullOrEmpty(code) || catalog == null || catalog.redeemOptions == null)
                return SkinRedeemType.CodeInvalid;

            SkinRedeemCatalogRecord.RedeemEntry entry = catalog.GetEntryByCode(code);

            // A code that matches nothing gives the default entry, with a null code and skin.
            if (entry.code != code || entry.skinReference == null || string.IsNullOrEmpty(entry.skinReference.AssetGUID))
                return SkinRedeemType.CodeInvalid;

            string skinGuid = entry.skinReference.AssetGUID;

            if (SaveManager.I.Skins.SkinUnlocked(skinGuid))
                return SkinRedeemType.AlreadyUnlocked;

            SaveManager.I.Skins.UnlockSkin(skinGuid);
            return SkinRedeemType.Success;
        }
    }
}

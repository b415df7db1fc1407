/*
 * Maps redeem codes to addressable skin prefabs, looked up by exact string match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SkinRedeemCatalogRecord: ScriptableObject
{
    [System.Serializable]
    public struct RedeemEntry
    {
        public string code;
        public AssetReferenceT<GameObject> skinReference;
    }
    
    [SerializeField] public List<RedeemEntry> redeemOptions;
    
    public RedeemEntry GetEntryByCode(string code)
    {
        // With no match, this returns a default entry whose code and reference are both null.
        return redeemOptions.FirstOrDefault(option => option.code == code);
    }
}

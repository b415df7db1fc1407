// Stand-in for UnityEngine.AddressableAssets.AssetReference(T): a serialized GUID that serves as the Addressables key.
using System;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// A null GUID becomes empty; the generic subclass only forwards it.
    /// </summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public virtual string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        public override string ToString() => $"[{m_AssetGUID}]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }
        public AssetReferenceT(string guid) : base(guid) { }
    }
}

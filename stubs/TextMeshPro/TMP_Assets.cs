// Stand-in for TextMeshPro's assets (TMP_Asset, TMP_FontAsset, TMP_SpriteAsset), MaterialReferenceManager's sprite-asset registry and TMP_TextUtilities' name hash.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject { }

    public class TMP_FontAsset : TMP_Asset { }

    public class TMP_SpriteAsset : TMP_Asset { }

    public class MaterialReferenceManager
    {
        static readonly Dictionary<int, TMP_SpriteAsset> spriteAssets = new Dictionary<int, TMP_SpriteAsset>();

        /// <summary>Registers the asset under the hash once; a later asset with the same hash is ignored.</summary>
        public static void AddSpriteAsset(int hashCode, TMP_SpriteAsset spriteAsset)
        {
            if (!spriteAssets.ContainsKey(hashCode)) spriteAssets.Add(hashCode, spriteAsset);
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>A case-sensitive shift-and-xor hash of the characters.</summary>
        public static int GetSimpleHashCode(string s)
        {
            var hash = 0;
            foreach (var c in s) hash = ((hash << 5) + hash) ^ c;
            return hash;
        }
    }
}

// Stand-in for UnityEngine.Purchasing.Security.Obfuscator (Unity IAP): refuses to decode; nothing here reads the stores' tangle data.
using System;

namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        /// <summary>Always throws: the store's receipt-validation data is not decoded here.</summary>
        public static byte[] DeObfuscate(byte[] data, int[] order, int key)
            => throw new NotSupportedException("The store's receipt data is not decoded here: the Unity IAP stand-in has no obfuscator.");
    }
}

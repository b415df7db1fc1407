/*
 * Supplies a byte array to Unity IAP's security code for Google Play, built the same way as the
 * other classes here. Data() passes the decoded data, order and key to the library helper.
 */
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle {
        private static byte[] data = System.Convert.FromBase64String("PLACEHOLDERGOOGLEPLAYTANGLEDATA=");
        private static int[] order = new int[] { 7,8,8,6,12,13,8,13,12,13,10,11,13,13,14 };
        private static int key = 243;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}

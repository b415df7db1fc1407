/*
 * Supplies a fixed byte array to Unity IAP's receipt-security code for the Apple store. The three
 * static fields are set during static initialization: the Base64 text becomes the data array,
 * alongside a fixed order array and key. Data() hands all three to the library helper in
 * UnityEngine.Purchasing.Security and returns the restored bytes. Nothing here reads the bytes
 * itself; callers take them from Data().
 */
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing.Security {
    public class AppleTangle {
        /// <summary>
        /// Decoded from Base64 when the class's statics initialize. These bytes are only meaningful
        /// after Data() has restored them.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("ApAw/iZEJRfF88O4tAPUUxHbxjBka2RubHlkYmMtTHh5ZWJ/ZHl0PG9haC1+eWxjaWx/aS15aH9gfi1sPY8Jtj2PDq6tDg8MDw8MDz0ACwQwK2othz5n+gCPwtPmriL0XmdWaRKIjogWlDBKOv+klk2DIdm8nR/V1DtyzIpY1KqUtD9P9tXYfJNzrF9jaS1uYmNpZHlkYmN+LWJrLXh+aKXRcy84xyjY1ALbZtmvKS4c+qyhckyllfTcx2uRKWYc3a626RYnzhIiPYzOCwUmCwwICAoPDz2MuxeMvj47Vz1vPAY9BAsOWAkLHg9YXjweCQseD1hePB49HAsOWAkHHgdMfX15ZGtkbmx5aC1vdC1sY3QtfWx/eTg/PDk9PjtXGgA+OD0/PTQ/PDk9CuFwNI6GXi3eNcm8spdCB2byJvEhLW5of3lka2RubHloLX1iYWRudFSqCARxGk1bHBN53rqGLjZKrthiCw5YEAMJGwkZJt1kSpl7BPP5ZoB9YWgtTmh/eWRrZG5seWRiYy1MeCs9KQsOWAkGHhBMfX1haC1OaH95Cz0CCw5YEB4MDPIJCD0ODAzyPRAFUz2PDBwLDlgQLQmPDAU9jwwJPbP5fpbj32kCxnRCOdWvM/R18mbFO5RBIHW64IGW0f56lv9733o9Qsx6eiNsfX1haCNuYmAibH19YWhubM1uPnr6NwohW+bXAiwD17d+FEK4PRwLDlgJBx4HTH19YWgtRGNuIzy8PVXhVwk/gWW+ghDTaH7yalNosZiTdwGpSoZW2Rs6PsbJAkDDGWTcKe/m3Lp90gJI7CrH/GB14Oq4GhqmrnyfSl5YzKIiTL719u59wOuuQS1iay15ZWgteWVoYy1sfX1hZG5sI02r+kpAcgVTPRILDlgQLgkVPRuGFITT9EZh+AqmLz0P5RUz9V0E3oJ+jG3LFlYEIp+/9UlF/W01kxj4dC1sfn54YGh+LWxubmh9eWxjbmh9YWgtX2JieS1OTD0TGgA9Oz05P40ZJt1kSpl7BPP5ZoAjTav6SkByCA0OjwwCDT2PDAcPjwwMDemcpAQni0WL+gAMDAgIDT1vPAY9BAsOWGFoLURjbiM8Kz0pCw5YCQYeEEx9uDeg+QIDDZ8GvCwbI3nYMQDWbxsACwQni0WL+gAMDAgIDQ6PDAwNUS1OTD2PDC89AAsEJ4tFi/oADAwMBSYLDAgICg8MGxNleXl9fjciInp5ZWJ/ZHl0PBs9GQsOWAkOHgBMfS1sY2ktbmh/eWRrZG5seWRiYy19dz2PDHs9AwsOWBACDAzyCQkODwyPDA0LBCeLRYv6bmkIDD2M/z0nC8QUf/hQA9hyUpb/KA63WIJAUAD8Gz0ZCw5YCQ4eAEx9fWFoLV9iYnm6FrCeTykfJ8oCELtAkVNuxUaNGkhzEkFmXZtMhMl5bwYdjkyKPoeMX2hhZGxjbmgtYmMteWVkfi1uaH9/bG55ZG5oLX55bHloYGhjeX4jPUTVe5I+GWisepnEIA8ODA0Mro8MEpzWE0pd5gjgU3SJIOY7r1pBWOFqggW5LfrGoSEtYn27Mgw9gbpOwmk4LhhGGFQQvpn6+5GTwl23zFVdXaeH2Nfp8d0ECjq9eHgs");
        /// <summary>
        /// The order array and the key go into the restoring call together with the data. They must
        /// stay paired with this exact array, since changing any one alone changes Data()'s output.
        /// </summary>
        private static int[] order = new int[] { 22,11,42,22,56,49,58,43,54,17,37,54,42,39,43,51,44,52,30,56,37,29,33,50,48,36,57,52,57,30,53,48,41,48,44,55,40,58,41,43,54,48,50,47,47,55,49,55,57,55,56,56,59,54,57,55,59,59,59,59,60 };
        private static int key = 13;

        public static readonly bool IsPopulated = true;

        /// <summary>
        /// Returns whatever the helper produces for the stored data, order and key.
        /// </summary>
        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}

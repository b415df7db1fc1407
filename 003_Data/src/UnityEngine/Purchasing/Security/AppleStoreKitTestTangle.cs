/*
 * Supplies a fixed byte array to Unity IAP's receipt-security code. The Base64 text is decoded
 * into a byte array when the class's static fields initialize. Data() then passes that array, the
 * order array and the key to the library helper, which turns them back into usable bytes.
 */
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing.Security {
    public class AppleStoreKitTestTangle {
        /// <summary>
        /// Decoded from Base64 once, during static initialization. The stored bytes are only meant
        /// to be read back through Data(), not used directly.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("1cf68f7dcb9xAPr29vby9/R19vg1DBGo5Tb19Pb39lTMx87H+PH0orZSif56TcrKOoegLxoYIi2AP2Tzx/3x/9zx9vLy8PT0x/rx/t1xv3GXgcClGwhb7qr74th9+AJ+PyDc6sbtZndOSBL7PMtM+bOV0Q3z3kG+lFxgbdw03S8nRRYirfrO7JiQ314kgecFB54bOpVuhg6XfXO/zzNKfPfHdfb99XX29vcsiGfL24T4LGDRN7DfvBytNtz+odtSXf70jMXGKx+/cQD69v724f+kg5iFkryeg8d19qSDmIWSvJ6Dx+ng+sXHx8PHxsbAbgxEfaJoGOrfT6jdJoRowrDATLEcQLd2ynDKh6YmM6p6UiuIna/tKcLFxMKt4PrDx8fExcDGwMLFxMKtxubH+PH0ovP8+/+kg5iFkryeg8b8x/7x9KLz8eT1oqTG4Mfi8f7dcQD69vb88vf0dfb290X3F8sGHx6VOJPLmneuxHs9wfHd5ux6vjn/CJFKNyHqt2mgTs9ngIGlJV+8h5lPkJDSTlybxJJaLzVtj7/4Hjs20Pox+kzPZ5zxMwv6EmKnOmY/TdIDrz68ZEz9D1bWyT+WLtM/qeiCyS1kLPP0+/+kg5iFkryeg8bmx/jx9KLz9aKkxuDH4vH+3XG/cQD69v724f8gE49fWF+aUDYtn9qROzje/KfbFPYI8/P09fVzx+Hx9KLq0vb2CPP7/M67PLiZN0SoQGJNTl+qvYNcGJh8WwJoR/7PVJmMPNGn/e0WfiaFgesY/n+Pkjl2BXqFEPDtmdHlAMVG6uT29gjz8sf09vYIx/nx9KLq+PbHqMbmx/jx9KLz9Pv/pIOYhZK8njiPW6pNyain3Kveeyo1IN3gKNVD5XQhcI+abkqpRP0XbzkBHTR5mp6DxubH+PH0ovP9+/+kg5iFkryeg91xv3EA+vb2/PL3x6jG5sf48fSi24IRu0blJAoU6Kn6ik+vIFeLE4jHdfSDx3X1q1f09fb19fb2x/rx/vv/pIOYhZK8noPG/Mf+8fSi8/HkexaGLL2yBNruYfShdlGzGYKArKT9+/+kg5iFkryeg8bmx/jx9KLz/HKPvzk3MuXmnfj7WdjyPZiNk4jXEJgX7BH6nzrSmTSB/wK9/FmNg8szXvxEOJX4DENLACxzqd8csPoGGukb3GbyUMq4");
        /// <summary>
        /// The order values and the key are fixed inputs to the restoring call. They belong to this
        /// exact data array, so changing any one of the three alone gives different output.
        /// </summary>
        private static int[] order = new int[] { 13,27,21,30,43,16,40,34,14,37,12,40,33,42,34,33,40,31,36,32,35,23,33,23,40,26,29,35,32,33,32,34,33,41,37,35,39,42,43,40,41,43,42,43,44 };
        private static int key = 247;

        public static readonly bool IsPopulated = true;

        /// <summary>
        /// Returns the helper's output for the stored array with this class's order and key.
        /// </summary>
        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}

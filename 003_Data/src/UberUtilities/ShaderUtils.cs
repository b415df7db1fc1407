using UnityEngine;
using UnityEngine.Rendering;

namespace UberUtilities
{
    /// <summary>
    /// Shader helpers shared by the Uber modules.
    /// </summary>
    public static class ShaderUtils
    {
        /// <summary>
        /// Enables or disables a global shader keyword at once.
        /// </summary>
        public static void ToggleKeyword(GlobalKeyword keyword, bool enabled)
        {
            if (enabled)
            {
                Shader.EnableKeyword(keyword);
            }
            else
            {
                Shader.DisableKeyword(keyword);
            }
        }

        /// <summary>
        /// Records the enabling or disabling of a global shader keyword into the buffer, so it takes
        /// effect when the buffer executes.
        /// </summary>
        public static void ToggleKeyword(this CommandBuffer buffer, GlobalKeyword keyword, bool enabled)
        {
            if (enabled)
            {
                buffer.EnableKeyword(keyword);
            }
            else
            {
                buffer.DisableKeyword(keyword);
            }
        }

        /// <summary>
        /// Sets one global texture per array entry. The first name may end in a number, which is the
        /// index of the first entry: "_ShadowMap0" with three textures sets _ShadowMap0, _ShadowMap1
        /// and _ShadowMap2. A name without a number gets the indices appended, starting at 0. Empty
        /// entries are set as well, which clears the global.
        /// </summary>
        public static void SetGlobalTextures(string firstName, Texture[] textures)
        {
            if (textures == null)
            {
                return;
            }

            int digitsStart = firstName.Length;
            while (digitsStart > 0 && char.IsDigit(firstName[digitsStart - 1]))
            {
                digitsStart--;
            }

            string baseName = firstName.Substring(0, digitsStart);
            int firstIndex = digitsStart < firstName.Length ? int.Parse(firstName.Substring(digitsStart)) : 0;

            for (int i = 0; i < textures.Length; i++)
            {
                Shader.SetGlobalTexture(baseName + (firstIndex + i), textures[i]);
            }
        }
    }
}

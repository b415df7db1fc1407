using System;

namespace UberUtilities
{
    /// <summary>
    /// Names the shader keyword that an enum member switches on, e.g. [ShaderKeyword("GRADIENT")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ShaderKeywordAttribute : Attribute
    {
        public string Keyword { get; }

        public ShaderKeywordAttribute(string keyword)
        {
            Keyword = keyword;
        }
    }
}

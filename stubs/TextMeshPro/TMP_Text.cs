// Stand-in for TMPro.TMP_Text and its UI components (TextMeshPro): text, font, style and color are held; preferred sizes are estimated from the text and fontSize.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex LineBreak = new Regex(@"<br\s*/?>|\n", RegexOptions.IgnoreCase);
        static readonly Regex SpriteTag = new Regex(@"<sprite[^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex Tag = new Regex(@"<[^>]*>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>Estimate: the longest visible line (rich-text tags removed, a sprite counts as one glyph) times half the font size.</summary>
        public float preferredWidth
        {
            get
            {
                var longest = 0;
                foreach (var line in VisibleLines()) longest = Math.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }

        /// <summary>Estimate: the number of lines times 1.2 times the font size (no wrapping).</summary>
        public float preferredHeight => string.IsNullOrEmpty(m_text) ? 0f : VisibleLines().Length * m_fontSize * 1.2f;

        float ILayoutElement.minWidth => 0f;
        float ILayoutElement.minHeight => 0f;

        string[] VisibleLines()
            => Array.ConvertAll(LineBreak.Split(SpriteTag.Replace(m_text ?? "", "\u25A1")), line => Tag.Replace(line, ""));

        /// <summary>The stand-in builds no mesh; the text's sizes are always worked out on demand.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_SelectionCaret : MaskableGraphic { }

    public class TMP_SubMeshUI : MaskableGraphic { }
}

// Stand-in for uGUI layout (LayoutGroup, GridLayoutGroup, LayoutElement, LayoutUtility, LayoutRebuilder, ContentSizeFitter, CanvasScaler) and UnityEngine.RectOffset: they hold their values; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>What a component tells the layout about its size (a negative value means "no opinion").</summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }

    public class GridLayoutGroup : LayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f;

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    /// <summary>Sizes from the enabled ILayoutElement components on the rect's object: the largest value given.
    /// The preferred size is never below the minimum size.</summary>
    public static class LayoutUtility
    {
        /// <summary>
        /// Unlike uGUI, which lets the component with the highest layoutPriority decide and takes
        /// the largest value only among equal priorities, this stub takes the largest value over
        /// all enabled components, since its ILayoutElement has no priority.
        /// </summary>
        public static float GetMinSize(RectTransform rect, int axis)
            => Largest(rect, e => axis == 0 ? e.minWidth : e.minHeight);

        public static float GetPreferredSize(RectTransform rect, int axis)
            => Mathf.Max(GetMinSize(rect, axis), Largest(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));

        static float Largest(RectTransform rect, System.Func<ILayoutElement, float> value)
        {
            var largest = 0f;
            if (rect == null) return largest;
            foreach (var element in rect.GetComponents<ILayoutElement>())
                if (!(element is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    largest = Mathf.Max(largest, value(element));
            return largest;
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>No layout is computed by the stand-in: sizes and positions stay as they were set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>
        /// In this stub the fitter has only the enum: uGUI's horizontalFit and verticalFit
        /// properties are absent, so no fit mode can be set.
        /// </summary>
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }
}

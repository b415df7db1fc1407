// Stand-in for TMPro.TMP_InputField (TextMeshPro): a selectable that holds the typed text.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [UnityEngine.SerializeField] protected string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}

/*
 * Gives each listed UI Image its own copy of its material. While dissolveEnabled is set, it pushes
 * the inspector's dissolve settings into every copy each frame. Awake makes the copies so that
 * shader changes affect only these images and not every Image that shares the original material.
 * Update then writes the seven dissolve properties through cached shader IDs, so changes to the
 * fields, whether from the inspector or an animation, show on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI.BoosterCardScreen
{
    public class BoosterCardMaterialPropertyController : MonoBehaviour
    {
        [SerializeField]  private Image[]    images;
        private Material[] _instanceMaterials;

        /// <summary>
        /// Property IDs are resolved once for the class, so Update avoids string lookups each
        /// frame. The names must match the shader's property names.
        /// </summary>
        private static readonly int DissolveEnabled       = Shader.PropertyToID("_DissolveEnabled");
        private static readonly int DissolveThreshold     = Shader.PropertyToID("_DissolveThreshold");
        private static readonly int DissolveEdgeThickness = Shader.PropertyToID("_DissolveEdgeThickness");
        private static readonly int DissolveEdgeColor     = Shader.PropertyToID("_DissolveEdgeColor");
        private static readonly int DissolveNoiseScale    = Shader.PropertyToID("_DissolveNoiseScale");
        private static readonly int DissolveNoiseScrollX  = Shader.PropertyToID("_DissolveNoiseScrollX");
        private static readonly int DissolveNoiseScrollY  = Shader.PropertyToID("_DissolveNoiseScrollY");

        [Space]
        [SerializeField] private bool  dissolveEnabled;
        [SerializeField, Range(0f, 1f)]    private float dissolveThreshold;
        [SerializeField, Range(0f, 0.25f)] private float dissolveEdgeThickness;
        [SerializeField] private Color dissolveEdgeColor;
        [SerializeField, Range(0f, 10f)] private float dissolveNoiseScale;
        [SerializeField] private float dissolveNoiseScrollX;
        [SerializeField] private float dissolveNoiseScrollY;

        void Awake()
        {
            _instanceMaterials = new Material[images.Length];
            for (int i = 0; i < images.Length; i++)
            {
                // The clone starts from the image's current material. Assigning it back makes the
                // image render with the clone, so later Set calls leave the shared material asset
                // untouched.
                _instanceMaterials[i] = Instantiate(images[i].material);
                images[i].material    = _instanceMaterials[i];
            }
        }

        void Update()
        {
            // While the flag is off nothing is written, so the materials keep the last values
            // pushed while it was on.
            if (!dissolveEnabled)
            {
                return;
            }

            foreach (Material material in _instanceMaterials)
            {
                // The enable flag is written as an int on every frame along with the other values,
                // so a copy turns dissolve on as soon as the flag is set.
                material.SetInt(DissolveEnabled, 1);
                material.SetFloat(DissolveThreshold,       dissolveThreshold);
                material.SetFloat(DissolveEdgeThickness,   dissolveEdgeThickness);
                material.SetColor(DissolveEdgeColor,       dissolveEdgeColor);
                material.SetFloat(DissolveNoiseScale,      dissolveNoiseScale);
                material.SetFloat(DissolveNoiseScrollX,    dissolveNoiseScrollX);
                material.SetFloat(DissolveNoiseScrollY,    dissolveNoiseScrollY);
            }
        }
    }
}

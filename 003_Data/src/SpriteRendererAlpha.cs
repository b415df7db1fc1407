/*
 * Copies the canvas group's alpha onto each listed sprite renderer every frame, so the sprites
 * fade along with the UI. GatherSpriteRenderers refills the list from this object and its
 * children.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteRendererAlpha : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] spriteRenderers;
    [SerializeField] private CanvasGroup canvasGroup;
    
    private void Update()
    {
        if (spriteRenderers.Length == 0)
        {
            return;
        }
        
        foreach (var spriteRenderer in spriteRenderers)
        {
            var color = spriteRenderer.color;
            color.a = canvasGroup.alpha;
            spriteRenderer.color = color;
        }
    }

    public void GatherSpriteRenderers()
    {
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }
}

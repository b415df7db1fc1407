/*
 * Holds an element index, resource data, an image and a sprite renderer as serialized fields, with
 * no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace World.LevelMap
{
    public class MapResource : MonoBehaviour
    {
        [SerializeField] private int elementIndex;
        [SerializeField] private ResourceData resourceData;
        [SerializeField] private Image resourceImage;
        [SerializeField] private SpriteRenderer spriteRenderer;
    }
}

/*
 * Sets the Unity layer on GameObjects: one method walks an entire transform hierarchy depth-first,
 * while the other touches only each given transform and its direct children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Misc
{
    public class LayerChanger
    {
        public static void ChangeLayerRecursively(Transform parentTransform, int newLayer)
        {
            parentTransform.gameObject.layer = newLayer;

            var childrenCount = parentTransform.childCount;

            // The children are gathered into an array first, and the recursive calls then work
            // from that snapshot.
            var children = new Transform[childrenCount];

            for (var i = 0; i < childrenCount; i++)
            {
                children[i] = parentTransform.GetChild(i);
            }

            for (var i = 0; i < childrenCount; i++)
            {

                ChangeLayerRecursively(children[i], newLayer);
            }
        }

        /// <summary>
        /// Only one level deep: grandchildren keep their layer, unlike with ChangeLayerRecursively.
        /// </summary>
        public static void ChangeLayers(IEnumerable<Transform> objects, int newLayer)
        {
            foreach (var obj in objects)
            {
                obj.gameObject.layer = newLayer;

                for (int i = 0; i < obj.childCount; i++)
                {
                    obj.GetChild(i).gameObject.layer = newLayer;
                }
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// Helpers for game objects and layers.
/// </summary>
public static class GameObjectExt
{
    /// <summary>
    /// Whether the mask includes the layer, e.g. mask 0b0100 contains layer 2. Layers outside
    /// 0..31 are never contained.
    /// </summary>
    public static bool LayerMaskContainsLayer(this LayerMask layerMask, int layer)
    {
        if (layer < 0 || layer > 31)
        {
            return false;
        }

        return (layerMask.value & (1 << layer)) != 0;
    }

    /// <summary>
    /// The layer index of a single-layer mask, e.g. mask 0b0100 gives 2. For a mask of several
    /// layers it is the lowest of them; an empty mask gives layer 0 (Default).
    /// </summary>
    public static int LayermaskToLayer(this LayerMask layerMask)
    {
        int mask = layerMask.value;

        if (mask == 0)
        {
            return 0;
        }

        int layer = 0;

        while ((mask & 1) == 0)
        {
            mask >>= 1;
            layer++;
        }

        return layer;
    }

    /// <summary>
    /// Puts the object on the layer the mask names (see <see cref="LayermaskToLayer"/>); its
    /// children keep theirs.
    /// </summary>
    public static void SetLayer(this GameObject gameObject, LayerMask layerMask)
    {
        gameObject.layer = layerMask.LayermaskToLayer();
    }

    /// <summary>
    /// Puts the object and every child, active or not, on the layer the mask names.
    /// </summary>
    public static void SetLayerRecursive(this GameObject gameObject, LayerMask layerMask)
    {
        int layer = layerMask.LayermaskToLayer();

        foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Calls SetActive only when the active state differs, so no OnEnable or OnDisable runs for an
    /// unchanged state. Returns whether it changed; a missing object is left alone.
    /// </summary>
    public static bool TrySetActive(this GameObject gameObject, bool active)
    {
        if (!gameObject || gameObject.activeSelf == active)
        {
            return false;
        }

        gameObject.SetActive(active);
        return true;
    }

    /// <summary>
    /// The game object behind a prefab or instance reference: the object itself, or the one a
    /// component sits on. Null for any other kind of object.
    /// </summary>
    public static GameObject GetGameObject(this Object obj)
    {
        switch (obj)
        {
            case GameObject gameObject:
                return gameObject;
            case Component component:
                return component ? component.gameObject : null;
            default:
                return null;
        }
    }
}

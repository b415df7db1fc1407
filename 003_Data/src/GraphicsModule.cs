using UnityEngine;

/// <summary>
/// Base of the graphics settings assets (UberObjectManager, UberResources, UberQualitySettings,
/// PointLightRenderer). Each module type has one shared Instance: the asset that was loaded first,
/// found among the loaded assets on first use, or, when the project holds none, a new asset with
/// the module's default values.
/// </summary>
public abstract class GraphicsModule<T> : ScriptableObject where T : GraphicsModule<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed module compares equal to null, so it is looked up again.
            if (instance == null)
            {
                instance = FindObjectOfType<T>(true);
            }

            if (instance == null)
            {
                // CreateInstance runs Awake, which registers the new asset as the instance.
                T created = CreateInstance<T>();
                created.name = typeof(T).Name;
                instance = created;
            }

            return instance;
        }
    }

    /// <summary>
    /// The first module asset that loads becomes the instance; later copies leave it in place.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = (T)this;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

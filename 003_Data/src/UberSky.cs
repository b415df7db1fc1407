/*
 * Holds sky settings edited in the inspector through serialized auto-property backing fields. It
 * hands them to UberObjectManager.Instance at Start and whenever SetSky is called.
 */
using UnityEngine;

public class UberSky : MonoBehaviour
{
    #region Variables
    [field: SerializeField]
    public Cubemap SkyCubemap { get; private set; }
    [field: SerializeField]
    public Color SkyColor { get; private set; } = Color.white;
    [field: SerializeField, Range(-10, 10)]
    public float SkyExposure { get; private set; }
    [field: SerializeField, Range(0, 2)]
    public float SkyDiffusion { get; private set; } = 1.0f;
    #endregion

    public void SetSky()
    {
        // Without a manager instance the call does nothing and is not retried.
        if (UberObjectManager.Instance != null)
        {
            UberObjectManager.Instance.SetSky(SkyCubemap, SkyColor, SkyExposure, SkyDiffusion);
        }
    }

    private void Start()
    {
        SetSky();
    }
}

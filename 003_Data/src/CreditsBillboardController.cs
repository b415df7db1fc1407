/*
 * A self-initializing billboard controller for a credits sign. On trigger entry it fetches or
 * creates the player's panel and fills a CreditsBillboardUI with this sign's job title, name,
 * width, name style and name font.
 */
using TMPro;
using UnityEngine;

public class CreditsBillboardController : BillboardController
{
    [Header("Credits")] [SerializeField] private float width = 1200.0f;
    [Space, SerializeField] private string jobTitle;
    [SerializeField] private string nameTitle;
    [Space, SerializeField] private FontStyles nameFontStyles;
    [SerializeField] private TMP_FontAsset nameFontAsset;

    void Awake()
    {
        // Initializes without an entity callback or an asset override.
        Initialize(null);
    }
    
    protected override void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out Player player)) return;
        sphereCollider.Value.radius = exitColliderRadius;
        // The configuration runs on every entry, including for a panel that already exists; a
        // panel of any other type is left unchanged.
        GetEntity(player, billboardUI =>
        {
            if (billboardUI is not CreditsBillboardUI creditsBillboardUI) return;
            creditsBillboardUI.SetText(jobTitle, nameTitle);
            creditsBillboardUI.SetWidth(width);
            creditsBillboardUI.SetNameFontStyle(nameFontStyles);
            creditsBillboardUI.SetNameFont(nameFontAsset);
        });
    }
}

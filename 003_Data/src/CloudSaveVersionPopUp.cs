/*
 * Popup that compares the cloud save version with the running app version and shows an id, which
 * CopyID copies to the system clipboard while triggering a copied animation.
 */
using UnityEngine;
using TMPro;

public class CloudSaveVersionPopUp : PopUp
{
    [SerializeField] private TMP_Text infoText;
    [SerializeField] private TMP_Text idText;
    [SerializeField] private Animator textCopiedAnimator;

    private string id;
    
    public void SetUp(string cloudVersion, string id)
    {
        this.id = id;
        infoText.text = $"cloudSaveInfo {cloudVersion} /  {Application.version}";
        
        // idText is set only after the sprite asset with the copy icon has loaded.
        AssetManager.LoadSpriteAsset($"SpriteAssets/UI/CopyUI.asset", () =>
        {
	        idText.text = $"{id}<sprite=\"CopyUI\" index=0>";
        });
    }
    
    public void CopyID()
    {
        textCopiedAnimator.SetTrigger(AnimHash.Show);
        
        GUIUtility.systemCopyBuffer = id;
    }
}

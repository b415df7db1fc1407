/*
 * Interaction prompt for a movable object: the right-button sprite for the player's input user is
 * prefixed to a localized term that reads drop while the object is active and pickup otherwise.
 */
using I2.Loc;
using InputManagement;

public class MovableObjectUI : BillboardUI
{
    [UnityEngine.SerializeField]
    private Localize localization;
    
    private MovableObject _movableObject;
    
    public void Setup(MovableObject movableObject, Player player)
    {
        _movableObject = movableObject;
        
        base.Setup(player);
        
        UpdateText();
    }

    public void UpdateText()
    {
        if (!Player.User.TryGetTarget(out InputUser user))
        {
            return;
        }
        
        localization.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "ButtonRight")} ";
        
        string term = _movableObject.Active ? "drop" : "pickup";
        localization.SetTerm(term);
    }
}

/// <summary>
/// The pop-ups the PopUpManager can load. Each name is also the address of the pop-up's prefab.
/// None is the zero value, meaning no pop-up.
/// </summary>
public enum PopUpType
{
    None,
    CollectPopUp,
    PrestigeCollectPopUp,
    RewardReceived,
    RespawnPopUp,
    TicketOfferExt,
    CrateOffer,
    GrandPrizeChestBoostPopUp,
    VIPDaily
}

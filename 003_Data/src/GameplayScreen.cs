/*
 * Gameplay HUD screen. On opening it also shows GameUI's resource panel; if a zone panel is
 * assigned, it initializes and sets up that panel and passes it the current planet's dungeon
 * pickup tracker data.
 */
using UI.PerPlayerUI;
using UnityEngine;

public sealed class GameplayScreen : GameScreen
{
    [Space]
    [SerializeField] private ZonePanel zonePanel;
    
    private ResourcePanel _resourcePanel;

    public ZonePanel ZonePanel => zonePanel;

    public override void Initialize(GameUI gameUI)
    {
        base.Initialize(gameUI);
        _resourcePanel = gameUI.ResourcePanel;
    }

    public override void Open(bool animate = true)
    {
        if (Opened)
            return;
        
        base.Open(animate);

        _resourcePanel.Show();

        if (zonePanel == null)
        {
            Debug.LogWarning("Can't setup zone panel, reference not found.");
            return;
        }

        zonePanel.Initialize();
        zonePanel.Setup();
        zonePanel.DungeonPickupTrackerSetup(LevelManager.I.CurrentLevel.PlanetData.DungeonPickupTrackerData);
    }
}

/*
 * Reads the current level's planet data during Setup. When the planet carries dungeon pickup
 * tracker data, it passes that data to listeners through OnDungeonPickupTrackerSetupDone.
 */
using Data;
using Data.Trackers;
using Data.Zones;
using Interfaces;
using UnityEngine;
using UnityEngine.Events;

namespace Pawns.Player
{
    public class PlayerZoneTracker : PawnComponent
    {
        [SerializeField] private BiomeData currentBiome;
        
        public UnityEvent<ZoneData> OnEnterZone { get; private set; } = new UnityEvent<ZoneData>();
        public UnityEvent<ZoneData> OnExitZone { get; private set; } = new UnityEvent<ZoneData>(); 

        [SerializeField] private ZoneData currentZoneData;
        [SerializeField] private ZoneData previousZoneData;
        
        public UnityEvent<PlanetPickupTrackerData> OnDungeonPickupTrackerSetupDone = new UnityEvent<PlanetPickupTrackerData>();
        
        private LevelPlanetData _currentPlanetData;
        
        /// <summary>
        /// A planet counts as a dungeon only when it exists and has pickup tracker data.
        /// </summary>
        public bool IsDungeon => _currentPlanetData != null && _currentPlanetData.DungeonPickupTrackerData != null;

        public override void Setup()
        {
            base.Setup();
            _currentPlanetData = LevelManager.I.CurrentLevel.PlanetData;
            // Missing planet data, or a non-dungeon planet, leaves the event unraised.
            if (_currentPlanetData == null)
                return;

            if (!IsDungeon)
                return;
            
            OnDungeonPickupTrackerSetupDone.Invoke(_currentPlanetData.DungeonPickupTrackerData);
        }
        
        public void OnEnterNewGroundTile(GroundTile newGroundTile)
        {
        }
    }
}

using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using Pawns.Player;

namespace World.Tutorial
{
    /// <summary>
    /// Level holding the tutorial manager. It keeps the ability off until the matching step turns
    /// it on.
    /// </summary>
    public class TutorialLevel : Level
    {
        [SerializeField] private TutorialManager tutorialManager;
        public TutorialManager TutorialManager => tutorialManager;

        public override IEnumerator Initialize(int levelIndex, LevelData levelData)
        {
            //Disable ability at the start of the level (will be enabled when player starts to play)
            PlayerActions.AbilityEnabled = false;

            // The ability is disabled before base initialization, so trackers initialized there
            // can re-enable it for passed steps.
            yield return base.Initialize(levelIndex, levelData);
        }

        protected override void OnDisable()
        {
            //Make sure ability is available after tutorial
            PlayerActions.AbilityEnabled = true;

            base.OnDisable();
        }
    }
}

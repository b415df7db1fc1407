using UnityEngine;

namespace Saves.Player
{
    /// <summary>
    /// Saved effect of one player: the effect id and the seconds it had left. Field names are the
    /// serialized keys, like the other player save data.
    /// </summary>
    [System.Serializable]
    public class PlayerEffectSaveData
    {
        [SerializeField]
        private string i;

        [SerializeField]
        private float t;

        public string Id
        {
            get { return i; }
            set { i = value; }
        }

        public float Time
        {
            get { return t; }
            set { t = value; }
        }

        public PlayerEffectSaveData(string id, float time)
        {
            i = id;
            t = time;
        }
    }
}

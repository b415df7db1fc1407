/*
 * An editor-created asset that holds attribute modifier lists for one to four players. Callers
 * pick the list that matches the current player count, and the asset's name serves as its
 * identifier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pawns.Attributes
{
    [CreateAssetMenu(fileName = "AttributeScaling", menuName = "Records/Attribute Scaling")]
    public class AttributeScalingRecord : ScriptableObject
    {
        [SerializeField] private List<AttributeModifier> onePlayerModifiers  = new List<AttributeModifier>();
        [SerializeField] private List<AttributeModifier> twoPlayerModifiers  = new List<AttributeModifier>();
        [SerializeField] private List<AttributeModifier> threePlayerModifiers = new List<AttributeModifier>();
        [SerializeField] private List<AttributeModifier> fourPlayerModifiers = new List<AttributeModifier>();

        /// <summary>
        /// PawnAttributes uses this as the key for the scaling modifiers, so it can remove them as
        /// a group.
        /// </summary>
        public string Id => name;

        public List<AttributeModifier> GetModifiers(int playerCount)
        {
            // Any count outside 1–4, including 0, gets a fresh empty list. The four stored lists
            // are returned as-is, not copied.
            return playerCount switch
            {
                1 => onePlayerModifiers,
                2 => twoPlayerModifiers,
                3 => threePlayerModifiers,
                4 => fourPlayerModifiers,
                _ => new List<AttributeModifier>()
            };
        }
    }
}

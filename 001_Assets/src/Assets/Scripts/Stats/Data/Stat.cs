/*
 * An asset describing a stat as an ordered list of tiers, each with a value and a point cost,
 * indexed from 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Stats.Data
{
    [CreateAssetMenu(fileName = "Stat", menuName = "Data/Stat", order = 0)]
    public class Stat : ScriptableObject
    {
        public bool NeverModified
        {
            get { return neverModified; }
        }

        public List<StatTier> Tiers
        {
            get
            {
                return tiers;
            }
        }

        [SerializeField]
        private bool neverModified;

        [SerializeField]
        private List<StatTier> tiers;

        public float GetValue(int tier)
        {
            // A tier index outside 0 to Count-1 throws from the list indexer.
            return Tiers[tier].Value;
        }

        public int GetCost(int tier)
        {
            return Tiers[tier].PointCost;
        }

        /// <summary>
        /// Builds an identifier from the asset name and the tier's position, e.g. the third tier of
        /// "Speed" gives "Speed_2"; a tier not in the list gives an empty string.
        /// </summary>
        public string ToString(StatTier tier)
        {
            for (int i = 0; i < Tiers.Count; i++)
            {
                if (Tiers[i] == tier)
                {
                    return name + "_" + i;
                }
            }

            return string.Empty;
        }
    }

    public class StatDefinition
    {

    }
}

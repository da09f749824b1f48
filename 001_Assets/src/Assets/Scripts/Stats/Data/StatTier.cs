/*
 * A serializable value-and-cost pair forming one tier of a stat, read-only from code.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Stats.Data
{
    [Serializable]
    public class StatTier
    {
        public float Value { get { return value; } }
        public int PointCost { get { return pointCost; } }

        [SerializeField]
        private float value;

        [SerializeField]
        private int pointCost;
    }
}

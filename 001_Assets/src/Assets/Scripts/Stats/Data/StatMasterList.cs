/*
 * An asset holding the full list of stats; the property returns the serialized list itself, not a
 * copy.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Scripts.Stats.Data
{
    [CreateAssetMenu(fileName = "StatMasterList", menuName = "Data/StatMasterList", order = 0)]
    public class StatMasterList : ScriptableObject
    {
        public List<Stat> List { get { return list; } }

        [SerializeField]
        private List<Stat> list;
    }
}

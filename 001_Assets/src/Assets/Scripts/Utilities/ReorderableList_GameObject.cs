/*
 * Serializable holder of a GameObject list, created empty so List starts non-null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    [Serializable]
    public class ReorderableList_GameObject
    {
        public List<GameObject> List = new List<GameObject>();
    }
}

using Assets.Scripts.Vallelio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Experience
{
public class XpSpawnPoint : SpawnPoint
    {

        [SerializeField]
        private int worth;

        List<Action<GameObject>> callbacks;
    }
}

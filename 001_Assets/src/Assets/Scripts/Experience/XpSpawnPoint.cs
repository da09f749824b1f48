/*
 * Spawns an experience pickup through the resource spawn manager at this spawn point's position,
 * then sets its worth to the value serialized on the point.
 */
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

        protected override GameObject SpawnObject()
        {
            var xp = ResourceSpawnManager.spawnManagerInstance.SpawnXp(transform.position, false);
            xp.GetComponent<ExperienceScript>().SetExperienceValue(worth);
            return xp;
        }
    }
}

/*
 * Fires mines from a launch point on the server and keeps at most maxMine of them alive. Each Fire
 * first drops list entries whose mines are already destroyed. It then spawns and records the new
 * mine and destroys the oldest when the count exceeds the limit. Destroying the weapon destroys
 * every mine still in its list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Mine
{
    public class MineWeapon : Weapon
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private Transform launchPoint;
        [SerializeField]
        private float lifeTime;
        [SerializeField]
        private float searchRadius = 10;
        [SerializeField]
        private int maxMine = 3;

        /// <summary>
        /// Live mines in firing order, oldest first. It is created in Start, so Fire depends on
        /// Start having run.
        /// </summary>
        private List<GameObject> mineList;

        public float SearchRadius
        {
            get
            {
                return this.searchRadius;
            }
        }

        // Use this for initialization
        private void Start()
        {
            this.mineList = new List<GameObject>(this.maxMine);
        }

        /// <summary>
        /// Responsible for creating mine projectile and firing it.
        /// </summary>
        public override void Fire(Vector2 velocity)
        {
            // Unity's null check is true for destroyed objects, so those entries are dropped. The
            // i-- re-checks the index that the next element shifted into.
            for (int i = 0; i < this.mineList.Count; i++)
            {
                if (this.mineList[i] == null)
                {
                    this.mineList.Remove(this.mineList[i]);
                    i--;
                }
            }

            // The Mine component and the shared projectile settings are all configured before
            // NetworkServer.Spawn.
            GameObject mine = Instantiate(this.prefab);
            mine.transform.position = this.launchPoint.position;
            mine.transform.rotation = this.launchPoint.rotation;
            Mine projectile = mine.GetComponent<Mine>();
            projectile.AssociatedPlayer = this.Player;
            projectile.SearchRadius = this.searchRadius;
            ProjectileScript script = SetupProjectile(mine);
            script.SetLifeTime(this.lifeTime);

            NetworkServer.Spawn(mine);
            this.mineList.Add(mine);

            // With maxMine 3, the fourth live mine makes Count 4, so the mine at index 0 is
            // removed and destroyed, leaving 3.
            if(this.mineList.Count > this.maxMine)
            {      
                if(this.mineList[0] != null)
                {
                    GameObject removeMine = this.mineList[0];
                    this.mineList.RemoveAt(0);
                    Destroy(removeMine);
                }
            }
        }

        void OnDestroy()
        {
            if(this != null)
            {
                // Destroys each remaining mine. Entries already destroyed are skipped by the null
                // checks.
                foreach (GameObject mine in this.mineList)
                {
                    if (mine != null)
                    {
                        if (mine.gameObject != null)
                        {
                            Destroy(mine.gameObject);
                        }
                    }
                }
            }
        }
    }
}

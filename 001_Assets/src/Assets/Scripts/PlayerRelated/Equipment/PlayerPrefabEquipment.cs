/*
 * Shows the equipped item as a prefab instance parented under parentTransform and swaps it
 * whenever the equipment changes. For a non-empty id, OnChanged polls
 * ProductDataLoader.ProductToBundleMap once per frame until the id appears. It then loads that
 * id's definition from the mapped bundle and spawns its Prefab through SpawnNew, which destroys
 * the previous instance first. An empty id falls back to the category's default prefab, and Start
 * spawns that default on clients when nothing is equipped.
 */
using System.Collections;
using Assets.Scripts.Bundles;
using Assets.Scripts.Purchasing;
using BetterUtil;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Equipment
{
    public class PlayerPrefabEquipment : PlayerEquipmentBase
    {
        [SerializeField] private Transform parentTransform;
        private GameObject current;
        public GameObject Current
        {
            get { return current; }
        }
        /// <summary>
        /// Returns null without spawning anything when the category has no default prefab.
        /// </summary>
        private GameObject SpawnDefault()
        {
            if (category.DefaultPrefab != null)
                return SpawnNew(category.DefaultPrefab);

            return null;
        }

        protected override IEnumerator OnChanged(string newEquip)
        {
            if (!string.IsNullOrEmpty(newEquip))
            {
                // Five-second deadline: if the id is still missing from the map by then, the
                // coroutine logs and exits with current unchanged.
                var endTime = Time.time + 5;
                while (!ProductDataLoader.ProductToBundleMap.ContainsKey(newEquip))
                {
                    if (Time.time > endTime)
                    {
                        Better.Log("Store item timed out: %", newEquip);
                        yield break;
                    }

                    yield return null;
                }

                var prefab =
                    ProductDataLoader.ProductToBundleMap[newEquip].Value.LoadAsset<ObvitecProductDefinition>(newEquip) as
                        PrefabDefinition;

                current = SpawnNew(prefab.Prefab);
            }
            else
            {
                current = SpawnDefault();
            }
        }

        GameObject SpawnNew(GameObject prefab)
        {
            if (current != null)
                Destroy(current);

            current = Instantiate(prefab);
            // With worldPositionStays false, the prefab's own local position, rotation and scale
            // are applied relative to parentTransform.
            current.transform.SetParent(parentTransform, false);
            current.SetActive(true);

            return current;
        }

        protected override void Start()
        {
            base.Start();

            // Only instances with an active client create the visual.
            if (!NetworkClient.active)
                return;

            //Set the gun for default
            if (string.IsNullOrEmpty(CurrentEquipId))
                current = SpawnDefault();
        }

        void UNetVersion()
        {
        }

        /// <summary>
        /// No state of its own is written; the dirty flag comes from the base class.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            var dirty = false;
            dirty |= base.OnSerialize(writer, forceAll);

            return dirty;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}

/*
 * Drops a player's lost experience as pickups on the server. EmittExperience asks the experience
 * manager how much of the amount is really lost and removes that much. It then splits the loss
 * into counts of 1, 5, 10, 100 and 1000 prefabs. Each piece is spawned at the body position,
 * registered with NetworkServer and scattered.
 */
using Assets.Scripts.Experience;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerExperienceEmitter : MonoBehaviour
    {
        [SerializeField]
        private Transform playersBodyTransform;
        #region Emission Resources
        [Header("Emission Resources")]
        [SerializeField]
        private GameObject spawnableResource;
        [SerializeField]
        private GameObject spawnableResource5;
        [SerializeField]
        private GameObject spawnableRsource10;
        [SerializeField]
        private GameObject spawnableResource100;
        [SerializeField]
        private GameObject spawnableResource1000;


        #endregion

        private bool deathExplosion;

        [SerializeField]
        private PlayerExperienceManager expManager;



        public int CheckOnEmmisionLossAmount(int amount)
        {
            // The experience manager decides how much of the requested amount is actually lost.
            var amountLost = expManager.CheckOnEmmisionLossAmount(amount);
            return amountLost;
        }

        public void EmittExperience(int amount, bool death)
        {
            var amountLost = CheckOnEmmisionLossAmount(amount);
            expManager.LoseExperience(amountLost);

            int ones = 0, fives = 0, tens = 0, hundreds = 0, thousands = 0;
            EmissionTypeDistributor(ref ones, ref fives, ref tens, ref hundreds, ref thousands, amountLost);
            EmmitPositionBased(spawnableResource, ones);
            EmmitPositionBased(spawnableResource5, fives);
            EmmitPositionBased(spawnableRsource10, tens);
            EmmitPositionBased(spawnableResource100, hundreds);
            EmmitPositionBased(spawnableResource1000, thousands);
        }
        private void EmmitPositionBased(GameObject resourcePrefab, int amount)
        {
            for (var i = 0; i < amount; i++)
            {
                var spawnedObject =
                    Instantiate(resourcePrefab, playersBodyTransform.position, Quaternion.identity);
                var script = spawnedObject.GetComponent<ExperienceScript>();
                script.SetLifeTime();
                NetworkServer.Spawn(spawnedObject);
                // Set after spawning so that vacuums skip the scattered orbs and do not pull them
                // straight back.
                script.CanBeSucked = false;
                script.Scatter();
            }
        }
        /// <summary>
        /// The counts always sum back to amountLost. Each band puts one step's worth into smaller
        /// pieces, so drops mix sizes: 47 gives 3 tens, 3 fives and 2 ones; 347 gives 2 hundreds,
        /// 13 tens, 3 fives and 2 ones; 2347 gives 1 thousand, 12 hundreds, 13 tens, 3 fives and 2
        /// ones.
        /// </summary>
        public void EmissionTypeDistributor(ref int ones, ref int fives, ref int tens, ref int hundreds, ref int thousands, int amountLost)
        {
            // A zero or negative loss leaves every count as the caller passed it.
            if (amountLost <= 0)
            {
                return;
            }   
            // Up to 10, only fives and ones are used; exactly 10 gives two fives.
            if (amountLost <= 10)
            {
                fives = amountLost / 5;
                ones = amountLost % 5;
                tens = 0;
                hundreds = 0;
                thousands = 0;
            }
            else if (amountLost <= 100)
            {
                ones = 10;
                amountLost -= 10;
                tens = amountLost / 10;
                ones += amountLost % 10;
                hundreds = 0;
                thousands = 0;

                fives = ones / 5;
                ones = ones % 5;
            }
            else if (amountLost <= 1000)
            {
                tens = 10;
                amountLost -= 100;
                hundreds = amountLost / 100;
                tens += amountLost % 100 / 10;
                ones = (amountLost % 100) % 10;

                tens = tens - 1;
                ones = ones + 10;
                thousands = 0;

                fives = ones / 5;
                ones = ones % 5;
            }
            else
            {
                hundreds = 10;
                amountLost -= 1000;
                thousands = amountLost / 1000;
                hundreds += amountLost % 1000 / 100;
                tens = (amountLost % 100) / 10;
                ones = (amountLost % 1000) % 10;

                hundreds = hundreds - 1;
                tens = tens + 10;
                tens = tens - 1;
                ones = ones + 10;

                fives = ones / 5;
                ones = ones % 5;
            }
        }
    }
}

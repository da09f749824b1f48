using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated
{
    /// <summary>
    /// Shows the shield object, and shows the shield sprite only while QualityControl.hideParticles
    /// is set.
    /// </summary>
    public class PlayerShieldIndicator : NetworkBehaviour
    {

        //Gameobject reference
        [SerializeField]
        private GameObject shield;

        [SerializeField]
        private GameObject shieldSprite;

        [SyncVar]
        private bool activated;

        /// <summary>
        /// Late-joining clients take the state from the synced flag here, since earlier
        /// RpcSetShield calls are not replayed to them.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            //On spawn on client, set shield if its enabled
            if (activated)
            {
                shield.SetActive(true);

                if (QualityControl.hideParticles)
                {
                    shieldSprite.SetActive(true);
                }
                else
                {
                    shieldSprite.SetActive(false);
                }
            }
        }

        //Set if shield is active or not
        public void SetShield(bool truth)
        {
            //Update syncvar so it persissts
            activated = truth;

            //Server should set shield off especially
            if (shield != null)
            {
                // The null check lets SetShield run on instances that have no shield object.
                shield.SetActive(truth);
            }

            if (QualityControl.hideParticles)
            {
                shieldSprite.SetActive(truth);
            }
            else
            {
                shieldSprite.SetActive(false);
            }

        }

        //Rpc in sync with multiple clients
        [ClientRpc]
        public void RpcSetShield(bool truth)
        {
            // Only changes visuals; the synced activated flag is left to SetShield.
            shield.SetActive(truth);

            if (QualityControl.hideParticles)
            {
                shieldSprite.SetActive(truth);
            }
            else
            {
                shieldSprite.SetActive(false);
            }
        }
    }
}

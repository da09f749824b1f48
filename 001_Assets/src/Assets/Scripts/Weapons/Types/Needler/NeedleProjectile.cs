using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Needler
{
    /// <summary>
    /// Class used to store/update needlePosition data and overwrite Projectiles movement and positioning methods.
    /// </summary>
    public class NeedleProjectile : ProjectileScript
    {
        /// <summary>
        /// Returns player transform of the parent game object and uses it to calculate current needle offset, this offsetting occurs on the client.
        /// </summary>
        [SyncVar(hook = "SetParentParent")]
        public GameObject parent;

        /// <summary>
        /// The offset vector is set by the needler weapon stores the needles offset.
        /// </summary>
        [SyncVar(hook = "SetParentOffset")]
        public Vector3 offset;

        private BulletPositionSend send;

        void Awake()
        {
            this.send = GetComponent<BulletPositionSend>();
        }

        /// <summary>
        /// Sticks the needle to the player it hits on the server.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();
            OnHitPlayer += Stick;
        }

        /// <summary>
        /// Stops the needle where it hit, parents it to the player's body and hands it to the player's needle handler.
        /// </summary>
        private void Stick(GameObject player)
        {
            Transform body = player.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform();
            Vector2 velocity = this.send.Velocity;
            this.disabled = true;
            this.IsAttachedToPlayer = true;
            this.send.ResetVelocity();
            this.offset = this.transform.position - body.position;
            this.parent = player;
            this.transform.parent = body;

            if (this.IsNeedle)
            {
                player.GetComponent<PlayerNeedleHandler>().AddNeedle(this.gameObject, this.AssociatedPlayer, this.DamageSourceName, velocity);
            }
        }

        /// <summary>
        /// Handles getting the transform if the client.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            if (this.parent)
            {
                this.transform.parent = this.parent.transform.root.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform();
                this.transform.position = this.transform.parent.position + this.offset;
            }
        }

        /// <summary>
        /// Setter method for the offsetting.
        /// </summary>
        public void SetParentOffset(Vector3 offset)
        {
            this.offset = offset;
            if (this.parent)
            {
                this.send.ResetVelocity();
                this.transform.parent = this.parent.transform.root.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform();
                this.transform.position = this.transform.parent.position + offset;
            }
        }

        /// <summary>
        /// Setter method for parent gameobject with needletransform is attached to.
        /// </summary>
        public void SetParentParent(GameObject parent)
        {
            this.parent = parent;
            if (this.parent)
            {
                this.send.ResetVelocity();
                this.transform.parent = this.parent.transform.root.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform();
                this.transform.position = this.transform.parent.position + this.offset;
            }
        }
    }
}

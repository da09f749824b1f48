/*
 * Client-side mirror of a guided missile. Each server update snaps position and heading, and
 * between updates the missile drifts on the last velocity. The server skips this, since it moves
 * the missile itself.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.GuidedMissile
{
    public class GuidedMissileReceive : NetworkBehaviour
    {
        private Vector3 currentVelocity;

        [ClientRpc(channel = 1)]
        public void RpcUpdate(Vector2 position, Vector2 velocity)
        {
            transform.position = position;
            currentVelocity = velocity;
            transform.up = velocity;
        }

        private void Update()
        {
            if (isServer)
                return;
            transform.position += currentVelocity * Time.deltaTime;
        }
    }
}

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    public class BulletPositionSend : NetworkBehaviour
    {
        public Vector2 Velocity { get; set; }

        public void SetTarget(GameObject target)
        {
        }

        public void ResetVelocity()
        {
            Velocity = Vector2.zero;
        }
    }
}

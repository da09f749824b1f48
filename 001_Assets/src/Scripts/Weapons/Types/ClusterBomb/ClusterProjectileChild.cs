using UnityEngine;

namespace Assets.Scripts.Weapons.Types.ClusterBomb
{
    public class ClusterProjectileChild : ProjectileScript
    {
        [SerializeField]
        private float blastRadius = 2f;
        [SerializeField]
        private int maxAOEDamage = 20;
        [SerializeField]
        private LayerMask explposionMask = -1;
    }

}

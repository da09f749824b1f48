/*
 * Turns its Flame's damage pulses on while fire is held and off on FireEnd. In Start, it gives the
 * flame the owning player and the damage source name.
 */
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.Flamethrower
{
    public class FlameThrowerWeapon : Weapon
    {
        [SerializeField]
        private Flame flame;

        // Use this for initialization
        private void Start()
        {

            flame.AssociatedPlayer = Player;
            flame.DamageSourceName = DamageSourceName;
        }

        public override void Fire(Vector2 velocity)
        {
            flame.ShouldCalculateCollisions = true;
        }

        public override void FireEnd(Vector2 velocity)
        {
            flame.ShouldCalculateCollisions = false;
        }
    }

}

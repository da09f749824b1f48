/*
 * Fires by spawning one pulse on the server at the position and rotation of the weapon's hierarchy
 * root. The pulse is handed the shooter, the damage source name and this weapon's knockback so it
 * can credit and push the players it hits.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Pulse
{
    public class PulseWeapon : Weapon
    {
        [SerializeField]
        private GameObject pulsePrefab;

        public override void Fire(Vector2 velocity)
        {

            GameObject pulse = Instantiate(pulsePrefab);
            pulse.transform.position = this.transform.root.position;
            pulse.transform.rotation = this.transform.root.rotation;
            Pulse pulseScript = pulse.GetComponent<Pulse>();
            pulseScript.AssociatedPlayer = this.Player;
            pulseScript.DamageSource = this.DamageSourceName;
            pulseScript.Knockback = this.knockBackApplier;

            NetworkServer.Spawn(pulse);
        }
    }
}

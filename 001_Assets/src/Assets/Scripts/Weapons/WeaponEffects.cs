/*
 * Fire and Release invoke the onFire and onRelease UnityEvents, so listeners wired in the
 * inspector run when a shot starts and when it is released.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    public class WeaponEffects : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onFire;
        [SerializeField]
        private UnityEvent onRelease;

        public void Fire()
        {
            this.onFire.Invoke();
        }

        public void Release()
        {
            this.onRelease.Invoke();
        }
    }
}

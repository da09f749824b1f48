using System.Collections.Generic;
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerNeedleHandler : MonoBehaviour
    {
        [SerializeField]
        private GameObject needleExplosionParticle;

        [SerializeField]
        private PlayerHealthManager healthManager;

        [SerializeField]
        private PlayerMovement movementRef;

        [SerializeField]
        private int needlesRequiredForExplosion = 5;

        [SerializeField]
        private int needleExplosionDamage = 45;

        [SerializeField]
        private float needleExplosionForce = 0.25f;

        [SerializeField]
        private float timeBeforeNeedleDeduction = 2f;

        [SerializeField]
        private int delayBeforeDeduction = 3;

        private float time;

        private List<GameObject> needlesInPlayer;
        private int currentNeedleCount;

        private GameObject sourcePlayer;
        private string weaponName;
        private Vector2 contactVelocity;

        private bool recentShot;

        private bool allowRemovingNeedles;
        private float needleRemoveTime;
    }
}

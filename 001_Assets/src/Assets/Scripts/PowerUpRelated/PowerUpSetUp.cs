/*
 * Only stores inspector references to a particle object and a mesh renderer; it has no logic.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PowerUpRelated
{
    public class PowerUpSetUp : MonoBehaviour
    {

        [SerializeField]
        private GameObject particle;
        [SerializeField]
        private MeshRenderer basicMesh;
    }
}

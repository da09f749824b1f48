using Assets.Scripts.SceneElements;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Makes the camera follow the object
    /// </summary>
    public class CameraTarget : MonoBehaviour
    {
        /// <summary>
        /// The scene element reference of the camera
        /// </summary>
        [SerializeField]
        private SceneElementReference cameraReference;

        /// <summary>
        /// What to follow. Only for the local player
        /// </summary>
        [SerializeField]
        private Transform target;

        /// <summary>
        /// Only the local player's copy moves the camera. Remote players on this client leave it
        /// alone.
        /// </summary>
        private void Start()
        {
            //If local player
            if (GetComponent<NetworkIdentity>().isLocalPlayer)
            {
                //Get camera component and follow
                CameraFollow script = SceneElements.SceneElements.Get(cameraReference).GetComponent<CameraFollow>();
                // Follow snaps straight to the target before smoothing begins.
                script.Follow(target);
            }
        }
    }
}

using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Allows the camera to follow an object and also handles shaking the screen
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        /// <summary>
        /// Reference to this script so that static methods can access the class
        /// </summary>
        public static CameraFollow cameraScript;

        [SerializeField]
        private float playerLerp;

        [SerializeField]
        private float mainMenuLerp;

        /// <summary>
        /// How fast the camera should move. Higher number=faster
        /// </summary>
        private float speed;

        /// <summary>
        /// What transform the camera should follow
        /// </summary>
        private Transform target;

        /// <summary>
        /// The distance the camera should be from the player so it appears at the correct zoom
        /// </summary>
        private float distance;

        /// <summary>
        /// How many shakes per second(to keep more consistent)
        /// </summary>
        private int shakesPerSecond = 60;

        /// <summary>
        /// The intensity of the current shake
        /// </summary>
        private float curIntensity;

        /// <summary>
        /// How fast the shake diminishes(lower=faster diminish)
        /// </summary>
        [SerializeField, Range(0.1f, .9f)]
        private float intensityShrinkRate;

        /// <summary>
        /// How long each "shake" should be
        /// </summary>
        private float shakeCooldown;

        /// <summary>
        /// The current cooldown of the camera for this shake. Is reset each shake
        /// </summary>
        private float curShakeCooldown;

        private void Awake()
        {
            cameraScript = this;

            // The starting z is kept as the fixed camera depth, and every Update forces z back to
            // it.
            distance = transform.position.z;
            // At 60 shakes per second, each shake waits about 0.0167 seconds.
            shakeCooldown = 1f / shakesPerSecond;          
        }

        private void Start()
        {
            // Handlers for ids 65 and 66 exist only when a client is running.
            if (NetworkClient.active)
            {
                HotNetworkManager.Instance.client.RegisterHandler(65, SetFollow);
                HotNetworkManager.Instance.client.RegisterHandler(66, ResetCamera);
            }
        }

        private void ResetCamera(NetworkMessage netMsg)
        {
            // Returns the camera to the origin on x and y while keeping the stored depth.
            transform.position = Vector3.forward * distance;
            target = null;
        }

        /// <summary>
        /// Shake the screen with the specified intensity.
        /// </summary>
        /// <param name="intensity"></param>
        public static void ShakeScreen(float intensity)
        {
            // Shakes don't add up. The stronger intensity wins.
            cameraScript.curIntensity = Mathf.Max(cameraScript.curIntensity, intensity);
        }

        /// <summary>
        /// Set the camera to follow the specified object
        /// </summary>
        /// <param name="newTarget"></param>
        public void Follow(Transform newTarget)
        {
            transform.position = newTarget.position;
            target = newTarget;
            // SetFollow calls this and then overrides speed with mainMenuLerp.
            speed = playerLerp;
        }

        public void SetFollow(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<GameObjectMessage>();
            Follow(message.Go.transform);
            // Must come after Follow, which sets speed to playerLerp.
            speed = mainMenuLerp;
        }

        // Update is called once per frame
        void Update()
        {
            // If no target, ignore
            if (target == null)
                return;

            //Lerp to the target with follow in mind
            var pos = Vector3.Lerp(transform.position, target.position, speed * Time.deltaTime);
            // Without this, the lerp would also pull z toward the target's depth.
            pos.z = distance;
            transform.position = pos;

            //If there is a shaking that needs done
            if (curIntensity > 0 && curShakeCooldown <= 0)
            {
                //shake camera
                transform.position += (Vector3)Random.insideUnitCircle * curIntensity;
                // Decays geometrically: with rate 0.5, an intensity of 1 drops to 0.25 after two
                // shakes. The lerp factor is speed times deltaTime, and Lerp clamps it at 1, which
                // snaps the camera to the target.
                curIntensity *= intensityShrinkRate; //Lower shake next time

                //Reset shake cooldown so it can shake again
                curShakeCooldown = shakeCooldown;
            }
            else
            {
                //Update cooldown
                curShakeCooldown -= Time.deltaTime;
            }
        }
    }
}

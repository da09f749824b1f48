using UnityEngine;

namespace Assets.Scripts.Experience
{
    /// <summary>
    /// Moves the experience slowly to the player
    /// </summary>
    public class ExperienceMover : MonoBehaviour
    {
        /// <summary>
        /// The experience script
        /// </summary>
        [SerializeField]
        private ExperienceScript expScriptRef;

        /// <summary>
        /// The desired position of the experience
        /// </summary>
        private Vector3 desiredPosition;

        /// <summary>
        /// How fast we should lerp
        /// </summary>
        private float movementSpeed;

        /// <summary>
        /// Controls if the experience move randomly or towards the player
        /// </summary>
        private bool vacuumeMovement;

        /// <summary>
        /// Moves towards the given position
        /// </summary>
        /// <param name="position"></param>
        public void UpdateDesiredPosition(Vector2 position, float speed)
        {
            // A new target cancels vacuum mode.
            vacuumeMovement = false;
            desiredPosition = position;
            movementSpeed = speed;
        }

        /// <summary>
        /// Start moving the experience towards the player
        /// </summary>
        public void StartVaccume()
        {
            // Vacuum only stops the lerp below. Nothing in this class moves toward the player.
            vacuumeMovement = true;
        }

        /// <summary>
        /// Speed 0 means idle. Otherwise the object eases toward the target: at speed 5 and 60 fps,
        /// it covers about 8% of the remaining distance each frame.
        /// </summary>
        private void Update()
        {
            //If it's not moving towards the player yet and it's not asleep
            if (!vacuumeMovement && movementSpeed != 0)
            {
                //Lerp to the desired position
                transform.position = Vector3.Lerp(transform.position, desiredPosition, movementSpeed * Time.deltaTime);
            }
        }
    }
}

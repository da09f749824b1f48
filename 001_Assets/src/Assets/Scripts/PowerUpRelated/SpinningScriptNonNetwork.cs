using UnityEngine;

namespace Assets.Scripts.PowerUpRelated
{
    /// <summary>
    /// Constantly rotates an object at a given speed
    /// </summary>
    public class SpinningScriptNonNetwork : MonoBehaviour
    {
        //Configure speed of spin
        [SerializeField]
        private float speed = 150f;

        /// <summary>
        /// Same spin with no network checks, and colliders are kept.
        /// </summary>
        void Update()
        {
            //Rotate the object by speed * time * direction
            transform.Rotate(Vector3.forward, speed * Time.deltaTime);
        }
    }
}

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PowerUpRelated
{
    /// <summary>
    /// Constantly rotates an object at a given speed
    /// </summary>
    public class SpinningScript : MonoBehaviour
    {
        //Configure speed of spin
        [SerializeField]
        private float speed = 150f;

        void Start()
        {   
            //If we are not the server, we dont need the colliders because
            //everythign related to this object is only purely visual at
            //this point
            if(!NetworkServer.active)
            {
                // Only clients drop both 2D colliders, so collisions happen on the server; a host
                // keeps them because NetworkServer is active there.
                Destroy(GetComponent<BoxCollider2D>());
                Destroy(GetComponent<CircleCollider2D>());
            }
        }

        /// <summary>
        /// Speed is in degrees per second around z; 150 gives a full turn in 2.4 s.
        /// </summary>
        void Update()
        {
            //Rotate the object by speed * time * direction
            transform.Rotate(Vector3.forward, speed * Time.deltaTime);
        }
    }
}

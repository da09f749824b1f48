using Assets.Scripts.SceneElements;
using Assets.Scripts.World;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PowerUpRelated
{
    /// <summary>
    /// The server removes powerups that end up outside the WallBoundaries rectangle.
    /// </summary>
    public class PowerUpBoundsChecker : NetworkBehaviour
    {

        //Tags
        [SerializeField]
        private string healthTag = "Health";
        [SerializeField]
        private string shieldTag = "Shield";
        [SerializeField]
        private string speedTag = "Speed";

        [SerializeField]
        private SceneElementReference walls;

        private WallBoundaries boundary;
        private float nextUpdate;

        //Time between updates to check if powerup is in bounds
        [SerializeField]
        private float updateInterval = 0.25f;

        private ResourceSpawnManager resourceManager;

        private void Start()
        {
            boundary = SceneElements.SceneElements.Get(walls).GetComponent<WallBoundaries>();
            resourceManager = ResourceSpawnManager.spawnManagerInstance;
        }

        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active || Time.time < nextUpdate)
                return;

            // Checks at most once per updateInterval; the default 0.25 gives four checks a second.
            nextUpdate = Time.time + updateInterval;

            //Powerups left outside the walls are removed so the spawner can replace them
            if (!CheckInBounds())
            {
                // Deregistered from the spawn manager before NetworkServer.Destroy removes it on
                // all clients.
                resourceManager.RemovePowerUp(gameObject);
                NetworkServer.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Edges are inclusive, so a position exactly on XMin or XMax counts as in bounds.
        /// </summary>
        bool CheckInBounds()
        {
            //If its off of valid bounds return false
            if (transform.position.y > boundary.YMax || transform.position.y < boundary.YMin ||
                 transform.position.x > boundary.XMax || transform.position.x < boundary.XMin)
                return false;

            //Powerup is in valid bounds
            return true;
        }
    }
}

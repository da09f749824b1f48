using UnityEngine;

namespace Assets.Scripts.Developer
{
    /// <summary>
    /// Removes its own GameObject at Start, so nothing on it outlives the first frame.
    /// </summary>
    public class Cheats : MonoBehaviour
    {
        void Start()
        {
            Destroy(gameObject); // to clean up editor entity
        }
    }
}

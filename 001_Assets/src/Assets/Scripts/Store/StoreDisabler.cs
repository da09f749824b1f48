/*
 * A component whose Start method has an empty body.
 */
using UnityEngine;

namespace Assets.Scripts.Store
{
    class StoreDisabler : MonoBehaviour
    {
        void Start()
        {
        }
    }
}

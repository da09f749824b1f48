/*
 * A component holding only an interval setting, five by default.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class ServerPing : MonoBehaviour
    {
        [SerializeField]
        private float interval = 5;
	}
}

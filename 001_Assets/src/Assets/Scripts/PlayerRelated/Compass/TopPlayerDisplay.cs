/*
 * Turns a marker image on or off; NetworkCompas enables it only on the current top player's
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated.Compass {
    public class TopPlayerDisplay : MonoBehaviour {
        [SerializeField] Image image;

        public void SetTopPlayer(bool top) {
            image.enabled = top;
        }
    }
}

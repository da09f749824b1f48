/*
 * Shows ping and player count in two Text fields through static setters that write into the last
 * instance to run Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Developer
{
    public class PingDisplay : MonoBehaviour
    {
        [SerializeField] private Text pingDisplay;
        [SerializeField] private Text playerDisplay;

        private static PingDisplay instance;

        [SerializeField] private string format = "F0";
        [SerializeField] private string suffix = " ms";
        [SerializeField] private string playerSuffix = " Players";

        private void Start()
        {
            // Until some instance has run Start, instance is null and both setters throw.
            instance = this;
        }

        public static float Ping
        {
            set
            {
                // With format F0 and the default suffix, a value of 42.6 is shown as "43 ms".
                instance.pingDisplay.text = value.ToString(instance.format) + instance.suffix;
            }
        }

        public static int PlayerCount
        {
            set
            {
                instance.playerDisplay.text = value + instance.playerSuffix;
            }
        }

    }
}

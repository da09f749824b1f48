using UnityEngine;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class MaxPlayerCountProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key { get { return "set-max-player-count"; } }

        public string Process(System.Net.HttpListenerRequest request)
        {
            return "Invalid message. Must provide number.";
        }
    }
}

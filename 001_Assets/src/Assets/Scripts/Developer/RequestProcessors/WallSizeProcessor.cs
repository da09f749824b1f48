using UnityEngine;
using System.Net;
using Assets.Scripts.PlayerRelated.Control;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class WallSizeProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key
        {
            get
            {
                return "set-wall-size";
            }
        }

        public string Process(HttpListenerRequest request)
        {
            return "Invalid message. Must provide float.";
        }
    }
}

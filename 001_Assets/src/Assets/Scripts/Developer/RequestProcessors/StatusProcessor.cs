using UnityEngine;
using System.Net;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class StatusProcessor : MonoBehaviour, RequestProcessor
    {
        [SerializeField]
        private int ticksSamples;

        [SerializeField]
        private int errorsSamples;

        [SerializeField]
        private int rttSamples;


        public string Key
        {
            get
            {
                return "get-status";
            }
        }

        public string Process(HttpListenerRequest request)
        {
            return null;
        }
    }
}

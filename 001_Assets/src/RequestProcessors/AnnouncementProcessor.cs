using UnityEngine;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class AnnouncementProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key { get { return "announcement";} }

        public string Process(System.Net.HttpListenerRequest request)
        {
            return "OK";
        }
    }
}

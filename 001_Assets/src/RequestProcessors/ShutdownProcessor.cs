using UnityEngine;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class ShutdownProcessor : MonoBehaviour, RequestProcessor
    {
        [SerializeField] private float announcementInterval;

        [SerializeField] private ObvitecServer obvitec;

        [SerializeField] private string announcement = "Server shutting down in {time}!";

        public static bool shuttingDown;
        public string Key { get { return "shutdown"; } }

        public string Process(System.Net.HttpListenerRequest request)
        {
            return "OK";
        }

        void OnApplicationQuit()
        {
            shuttingDown = true;
        }
    }
}

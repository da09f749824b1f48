/*
 * Handles "shutdown". Each request starts its own countdown that repeatedly broadcasts the
 * announcement, with {time} replaced by the remaining seconds rounded up, then sets shuttingDown
 * and quits. With 25 seconds and an interval of 10, it shows "25" for 10 s, "15" for 10 s and "5"
 * for 5 s, then quits.
 */
using System.Collections;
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
            float seconds;
            if (!float.TryParse(request.QueryString["seconds"], out seconds))
                return "Invalid message. Must provide float.";

            StartCoroutine(ShutDown(seconds));
            return "OK";
        }

        private IEnumerator ShutDown(float seconds)
        {
            // A value of zero or less skips the loop and quits at once.
            while (seconds > 0f)
            {
                float wait = Mathf.Min(announcementInterval, seconds);
                // Each announcement lasts exactly until the next one replaces it.
                AnnouncementProcessor.Announce(announcement.Replace("{time}", Mathf.CeilToInt(seconds).ToString()), wait);
                yield return new WaitForSeconds(wait);
                seconds -= wait;
            }
            shuttingDown = true;
            Application.Quit();
        }

        void OnApplicationQuit()
        {
            // The flag is also set on any other quit, not only after the countdown.
            shuttingDown = true;
        }
    }
}

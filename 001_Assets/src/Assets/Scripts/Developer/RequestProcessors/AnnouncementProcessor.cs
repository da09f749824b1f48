/*
 * Handles "announcement" requests. It reads seconds and text from the query and broadcasts an
 * AnnouncementMessage to all clients under the message type that AnnouncementDisplay registers.
 */
using Assets.Scripts.Announcement;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class AnnouncementProcessor : MonoBehaviour, RequestProcessor
    {
        /// <summary>
        /// Sender and receiver share this constant; it must not clash with other registered message
        /// types.
        /// </summary>
        public const short AnnouncementMsgType = 50;

        public string Key { get { return "announcement";} }

        public string Process(System.Net.HttpListenerRequest request)
        {
            float seconds;
            // A missing or unparsable seconds value returns this text, which ManagementServer
            // sends with status 200 because it is not null.
            if (!float.TryParse(request.QueryString["seconds"], out seconds))
                return "Invalid message. Must provide float.";

            Announce(request.QueryString["text"], seconds);
            return "OK";
        }

        public static void Announce(string text, float seconds)
        {
            NetworkServer.SendToAll(AnnouncementMsgType, new AnnouncementMessage(text, seconds));
        }
    }
}

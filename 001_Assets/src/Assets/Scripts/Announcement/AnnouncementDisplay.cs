/*
 * Shows server announcements one at a time in a Text. Each AnnouncementMessage received from the
 * network is queued, and one ShowQueue coroutine shows each message for its Seconds and then
 * blanks the text. The showing flag keeps a second coroutine from starting while the queue is
 * being shown.
 */
using Assets.Scripts.Developer.RequestProcessors;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace Assets.Scripts.Announcement
{
    public class AnnouncementDisplay : MonoBehaviour
    {
        [SerializeField] private Text display;

        private Queue<AnnouncementMessage> messages;
        private bool showing;

        void Awake()
        {
            messages = new Queue<AnnouncementMessage>();

            if (NetworkClient.active)
            {
                // The handler is registered only if a client is already active when Awake runs; a
                // display created earlier never receives announcements.
                NetworkManager.singleton.client.RegisterHandler(AnnouncementProcessor.AnnouncementMsgType, HandleAnnouncement);
            }
        }

        void HandleAnnouncement(NetworkMessage netMsg)
        {
            AnnouncementMessage msg = netMsg.ReadMessage<AnnouncementMessage>();

            messages.Enqueue(msg);

            // A message that arrives while the coroutine runs is only queued, and the running loop
            // picks it up.
            if (!showing)
            {
                StartCoroutine(ShowQueue());
            }
        }

        IEnumerator ShowQueue()
        {
            showing = true;
            while (messages.Any())
            {
                AnnouncementMessage msg = messages.Dequeue();
                display.text = msg.Message;
                yield return new WaitForSeconds(msg.Seconds);
                display.text = string.Empty;
            }
            showing = false;
        }
    }

    /// <summary>
    /// Serialize and Deserialize must keep the same field order: Message first, then Seconds as a
    /// float.
    /// </summary>
    public class AnnouncementMessage : MessageBase
    {
        /// <summary>
        /// ReadMessage needs a parameterless constructor to create the message before Deserialize
        /// fills it.
        /// </summary>
        public AnnouncementMessage() : base()
        {

        }

        public AnnouncementMessage(string message, float seconds)
        {
            Message = message;
            Seconds = seconds;
        }

        public string Message { get; private set; }
        public float Seconds { get; private set; }

        public override void Deserialize(NetworkReader reader)
        {
            Message = reader.ReadString();
            Seconds = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Message);
            writer.Write(Seconds);       
        }
    }
}

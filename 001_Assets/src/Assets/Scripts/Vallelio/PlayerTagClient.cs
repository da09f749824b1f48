/*
 * Asks the server for player tags whenever the name field changes while a client is active, and
 * fills the dropdown on the same object with the tags that come back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Vallelio
{
    public class PlayerTagClient : MonoBehaviour
    {

        /// <summary>
        /// PlayerTagServer uses the same id, so requests and replies share one message type.
        /// </summary>
        private const short PlayerTagMsgType = 51;

        [SerializeField]
        private InputField input;

        private Dropdown dropdown;

        public void InputChanged()
        {
            if (NetworkClient.active)
                RequestTags(input.text);
        }

        private void RequestTags(string name)
        {
            // The request carries only the name; Size stays 0, so no tags are written.
            var msg = new PlayerTagMessage(name);
            HotNetworkManager.Instance.client.Send(PlayerTagMsgType, msg);
        }

        private void ReceiveTags(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<PlayerTagMessage>();
            foreach (var tag in msg.Tags)
                Debug.Log("Received tag: " + tag);
            dropdown.ClearOptions();
            dropdown.AddOptions(msg.Tags.ToList());
        }

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
        }

        private void Start()
        {
            // Registering here needs NetworkManager.singleton.client to exist by Start, or this
            // line throws a null reference.
            NetworkManager.singleton.client.RegisterHandler(PlayerTagMsgType, ReceiveTags);
        }

    }
}

/*
 * Fills one server row in the debug list. It keeps the ServerData for ConnectButton, then walks
 * the member names in sorted order and adds a child text only for names in keysToList. The order
 * of keysToList itself does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Developer;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.DebugMenu
{
    public class ServerListing : MonoBehaviour
    {
        [SerializeField] private List<string> keysToList;
        [SerializeField] private Transform membersParent;
        [SerializeField] private GameObject listingMemberPrefab;
        public ServerData ServerData { get; private set; }

        public void SetListing(ServerData serverData, string matchmaker, Dictionary<string, string> members)
        {
            ServerData = serverData;
            List<string> memberKeys = members.Keys.ToList();
            memberKeys.Sort();
            foreach (string member in memberKeys)
            {
                if (!keysToList.Contains(member))
                    continue;

                GameObject listing = Instantiate(listingMemberPrefab, membersParent);
                string value = members[member];
                // A loopback host value is shown as the matchmaker address that returned this
                // listing.
                if (value == "127.0.0.1")
                    value = matchmaker;

                listing.GetComponentInChildren<Text>().text = value;
            }
        }
    }
}

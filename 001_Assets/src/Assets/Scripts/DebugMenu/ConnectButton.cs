/*
 * On click, starts a connection to the server of the selected tab in the debug menu.
 */
using Assets.Scripts.Vallelio;
using Assets.Scripts.UITools;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.DebugMenu
{
    public class ConnectButton : MonoBehaviour
    {
        [SerializeField] private TabMenuParent tabMenu;
        [SerializeField] private ServerJoiner joiner;

        public void OnClick()
        {
            // With no tab selected the click does nothing. The selected tab must carry a
            // ServerListing.
            if (tabMenu.CurrentTab != null)
            {
                ServerListing listing = tabMenu.CurrentTab.GetComponent<ServerListing>();
                joiner.StartConnection(listing.ServerData);
            }
        }
    }
}

// The client's debug menu in the scene (debug builds): the server list (SearchForServers, ConnectButton).
using System.Collections.Generic;
using Assets.Scripts.DebugMenu;
using Assets.Scripts.UITools;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    public static class DebugMenu
    {
        /// <summary>
        /// SearchForServers gets the three input fields, a TabMenuParent for its listings and the
        /// Listing factory as its prefab. The search button calls its Search.
        /// </summary>
        public static void Client(Settings settings, Transform canvas, ServerJoiner joiner)
        {
            var menu = Ui.Panel(canvas, "DebugMenu", Debug.isDebugBuild).transform;
            var search = menu.gameObject.AddComponent<SearchForServers>();
            Engine.Set(search, "mmServerField", Ui.Input(menu, "ServerList"));
            Engine.Set(search, "usernameField", Ui.Input(menu, "Username"));
            Engine.Set(search, "passwordField", Ui.Input(menu, "Password"));
            var listings = Ui.Add<TabMenuParent>(menu, "Listings");
            Engine.Set(search, "listingParent", listings.transform);
            Engine.Set(search, "listingPrefab", Engine.Prefab(Listing));
            Ui.Button(menu, "SearchButton", search.Search);
            // ConnectButton shares the same listings TabMenuParent as the search, and gets the
            // joiner passed in.
            var connect = Ui.Add<ConnectButton>(menu, "ConnectButton");
            Engine.Set(connect, "tabMenu", listings);
            Engine.Set(connect, "joiner", joiner);
            // As JoinButton: then the start menu and its tags list show.
            var startMenu = (GameObject)Engine.Get(joiner, "startMenu");
            // UnityEvent listeners run in the order added, so the connect call comes before the
            // start menu shows. Tags is looked up only at click time, so startMenu needs a direct
            // child named Tags or the click throws.
            var onClick = connect.gameObject.AddComponent<Button>().onClick;
            onClick.AddListener(connect.OnClick);
            onClick.AddListener(() => startMenu.SetActive(true));
            onClick.AddListener(() => startMenu.transform.Find("Tags").gameObject.SetActive(true));
        }

        // A listing: a tab to select (its "Selected" mark shows when it is the current one) with the server's fields.
        private static GameObject Listing()
        {
            var listing = new GameObject("Listing", typeof(RectTransform));
            var tab = listing.AddComponent<TabMenuChild>();
            Engine.Set(tab, "content", Ui.Label(listing.transform, "Selected", "*").gameObject);
            listing.AddComponent<Button>().onClick.AddListener(tab.OnClickThis);
            // ServerListing shows only these four keys, under the Members panel, and uses a
            // parentless Member label as its member prefab.
            var members = listing.AddComponent<ServerListing>();
            Engine.Set(members, "keysToList", new List<string> { "gamePort", "ip", "name", "playerCount" });
            Engine.Set(members, "membersParent", Ui.Panel(listing.transform, "Members", true).transform);
            Engine.Set(members, "listingMemberPrefab", Ui.Label(null, "Member", "").gameObject);
            return listing;
        }
    }
}

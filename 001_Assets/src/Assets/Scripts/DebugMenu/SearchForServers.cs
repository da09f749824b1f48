/*
 * Searches matchmaker servers for the debug menu. Search destroys the old listings and starts a
 * coroutine that queries each comma-separated address in turn with HTTP Basic auth. A JSON array
 * answer is parsed into many ServerData and any other non-empty answer into one. Each result
 * becomes a ServerListing row whose fields are read by reflection as name and value strings.
 */
using System;
using Assets.Scripts.Developer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.DebugMenu
{
    public class SearchForServers : MonoBehaviour
    {
        [SerializeField] private InputField mmServerField;
        [SerializeField] private InputField usernameField;
        [SerializeField] private InputField passwordField;

        [SerializeField] private Transform listingParent;
        [SerializeField] private GameObject listingPrefab;

        private void WebRequestCallback(string matchmaker, ServerData serverData)
        {
            if (serverData == null)
                return;

            Type type = serverData.GetType();

            // GetFields returns the public fields, and concatenating with an empty string turns a
            // null value into "". For example, a port field holding 7777 becomes the entry "port"
            // → "7777".
            Dictionary<string, string> members = type.GetFields().ToDictionary(f => f.Name, f => string.Empty + f.GetValue(serverData));

            GameObject listing = Instantiate(listingPrefab, listingParent);
            listing.GetComponent<ServerListing>().SetListing(serverData, matchmaker, members);
            listing.transform.localScale = Vector3.one;
        }

        public void Search()
        {
            foreach (Transform child in listingParent)
            {
                // Destroy is deferred to the end of the frame, so the old rows vanish before any
                // new results, which come after a web request.
                Destroy(child.gameObject);
            }

            StartCoroutine(StartSearch());
        }

        private IEnumerator StartSearch()
        {
            // Split does not trim, so each entry is used exactly as typed, including any spaces.
            string[] addresses = mmServerField.text.Split(',');

            string auth = usernameField.text + ":" + passwordField.text;
            byte[] bytes = Encoding.UTF8.GetBytes(auth);
            // Basic auth header value: "user:password" as UTF-8 bytes, then Base64.
            string authEncoded = Convert.ToBase64String(bytes);

            foreach (string address in addresses)
            {
                UnityWebRequest www = UnityWebRequest.Get(address);
                www.SetRequestHeader("Authorization", "Basic " + authEncoded);
                // Requests run one after another; the next address is not queried until this one
                // finishes.
                yield return www.Send();
                if (www.isError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (!string.IsNullOrEmpty(www.downloadHandler.text))
                    {
                        Debug.Log(www.downloadHandler.text);
                        if (www.downloadHandler.text[0] == '[')
                        {
                            // JsonUtility cannot parse a top-level array, so the array is wrapped
                            // as a field: [{…}] becomes {"serverDatas":[{…}]}.
                            string response = "{\"serverDatas\":" + www.downloadHandler.text + "}";
                            ServerData[] datas = JsonUtility.FromJson<ServerDataArray>(response).serverDatas;
                            foreach (ServerData data in datas)
                            {
                                WebRequestCallback(address, data);
                            }
                        }
                        else
                        {
                            ServerData data = JsonUtility.FromJson<ServerData>(www.downloadHandler.text);
                            WebRequestCallback(address, data);
                        }
                    }
                }
                // Each request is disposed after its answer is handled, whether it failed or not.
                www.Dispose();
            }
        }
    }
}

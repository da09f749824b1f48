/*
 * Handles "get-player-count" by returning HotNetworkManager.GetNumPlayers as decimal text.
 */
using Assets.Scripts.Vallelio;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Developer.RequestProcessors
{
    public class PlayerCountProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key { get { return "get-player-count"; } }

        public string Process(System.Net.HttpListenerRequest request)
        {
            return HotNetworkManager.GetNumPlayers().ToString();
        }
    }
}

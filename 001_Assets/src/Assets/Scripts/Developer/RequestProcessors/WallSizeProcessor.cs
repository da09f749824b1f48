/*
 * Handles the "set-wall-size" request by passing a float from the "size" query value to
 * LevelSizeManager's target multiplier.
 */
using UnityEngine;
using System.Net;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.SceneElements.LevelSize;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class WallSizeProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key
        {
            get
            {
                return "set-wall-size";
            }
        }

        public string Process(HttpListenerRequest request)
        {
            float size;
            // A missing or non-numeric value fails the parse and gets the error text, leaving the
            // multiplier untouched.
            if (!float.TryParse(request.QueryString["size"], out size))
                return "Invalid message. Must provide float.";

            LevelSizeManager.Instance.SetTargetMultiplier(size);
            return "OK";
        }
    }
}

using System;
using UnityEngine;

namespace Assets.Scripts.SessionPoints
{
    /// <summary>
    /// This manager persists with the client to get an updated sessionId. Because when the server changes scenes but is not dedicated
    /// it randomises the SessionPointsManager instance each time
    /// </summary>
    public class ClientSessionPointsManager : MonoBehaviour
    {
        public static ClientSessionPointsManager Instance { get; private set; }
        public string SessionId { get; private set; }

        private void Awake()
        {
            // Only the first instance survives scene loads. Later copies destroy their whole
            // object, so the session id is generated once per run.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            // A fresh GUID for each run identifies this client.
            SessionId = Guid.NewGuid().ToString();

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}

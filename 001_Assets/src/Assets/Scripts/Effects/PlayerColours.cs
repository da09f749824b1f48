using Assets.Scripts.SceneElements;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Controls colours for any item on the player
    /// </summary>
    public class PlayerColours : NetworkBehaviour
    {
        /// <summary>
        /// A delegate function
        /// </summary>
        public delegate void DelVoidColor(Color newColor);

        /// <summary>
        /// Possible colours for the player
        /// </summary>
        [SerializeField]
        private Color[] colors;

        /// <summary>
        /// SE reference to chat button
        /// </summary>
        [SerializeField]
        private SceneElementReference chatButtonBorder;

        /// <summary>
        /// SE reference to expanded chat button
        /// </summary>
        [SerializeField]
        private SceneElementReference expandedChatButtonBorder;

        /// <summary>
        /// Render refs
        /// </summary>
        private List<SpriteRenderer> images;

        /// <summary>
        /// The child connections and their colors
        /// </summary>
        private static Dictionary<NetworkConnection, Color> connectionColors = new Dictionary<NetworkConnection, Color>();

        /// <summary>
        /// The color of the player
        /// </summary>
        [SyncVar(hook ="UpdateColor")]
        private Color color;

        public Color GetPlayersColor(){
            return color;
        }

        /// <summary>
        /// Triggered whenever a new colour is chosen
        /// </summary>
        public event DelVoidColor OnColourChanged;

        /// <summary>
        /// The server picks the colour. Assigning the SyncVar sends it to clients, where the hook
        /// applies it.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();
            UpdateColor(GenerateColor());
        }

        /// <summary>
        /// Manages who gets what color. Var "connectionColours" holds each connection client (or child connects) with their generated colour.
        /// </summary>
        /// <returns></returns>
        private Color GenerateColor()
        {
            Color tempReturnColor;
            
            //If it can find the connection and its colour already
            if (connectionToClient != null && connectionColors.TryGetValue(connectionToClient, out tempReturnColor))
            {
                return tempReturnColor;
            }

            // Shuffles a copy so the serialized colors keep their order.
            Color[] colorArray = new Color[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                colorArray[i] = colors[i];
            }

            Shuffle(colorArray);

            tempReturnColor = colorArray[UnityEngine.Random.Range(0, colorArray.Length - 1)];
            //Save that color
            if (connectionToClient != null)
            {
                // Without a client connection, a fresh colour is drawn each time and nothing is
                // stored.
                connectionColors[connectionToClient] = tempReturnColor;
            }
            return tempReturnColor;
        }

        private void Shuffle(Color[] colourArray)
        {
            // Fisher-Yates shuffle from the last index down.
            System.Random rnd = new System.Random();

            for (int i = colourArray.Length - 1; i > 0; i--)
            {
                // j may equal i, which leaves that element in place.
                int j = rnd.Next(0, i + 1);

                Color temp = colourArray[i];
                colourArray[i] = colourArray[j];
                colourArray[j] = temp;
            }
        }

        /// <summary>
        /// Sets up.
        /// </summary>
        public void Awake()
        {
            images = new List<SpriteRenderer>();
        }

        private void Start()
        {
            //Update the color one more time in case client was not initialized yet
            UpdateColor(color);
        }

        /// <summary>
        /// Register a new image to the list
        /// </summary>
        /// <param name="image"></param>
        public void RegisterImage(SpriteRenderer image)
        {
            // A late registration gets the current colour immediately.
            images.Add(image);
            image.color = color;
        }

        /// <summary>
        /// Updates the image color
        /// </summary>
        /// <param name="c"></param>
        private void UpdateColor(Color c)
        {
            // The hook replaces the SyncVar assignment on clients, so it must store the value
            // itself.
            color = c;

            //If it is a mobile platform and this is the player
            if(Application.isMobilePlatform && isLocalPlayer)
            {
                //Update the buttons
                var chatButtonImage = SceneElements.SceneElements.Get(chatButtonBorder).gameObject.GetComponent<Image>();
                var expandedChatButtonImage = SceneElements.SceneElements.Get(expandedChatButtonBorder).gameObject.GetComponent<Image>();
                if (chatButtonImage != null)
                {
                    chatButtonImage.color = c;
                }

                //disable expanded chat when colour is assigned...because wow that looks bad
                if (expandedChatButtonImage != null)
                {
                    expandedChatButtonImage.color = c;
                    // The expanded chat's parent is hidden every time a colour is applied.
                    expandedChatButtonImage.gameObject.transform.parent.gameObject.SetActive(false);
                }
            }

            //Update images in lis
            foreach (var image in images)
            {
                // Destroyed renderers stay in the list and are skipped here.
                if(image != null)
                {
                    image.color = c;
                }
            }

            //Raise event
            if (OnColourChanged != null)
                OnColourChanged(c);
        }
    }
}

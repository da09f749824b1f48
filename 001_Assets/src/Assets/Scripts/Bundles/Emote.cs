/*
 * Holds the serializable data for one emote, set in the Inspector and exposed through read-only
 * properties. According to the tooltips, emotePrefab takes precedence over emoteSprite, which
 * takes precedence over emoteText. The text is still needed as the emote's name.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Bundles
{
    [Serializable]
    public class Emote
    {
        [Tooltip("Name of emote in mobile chat window. Also the text of the emote " +
                 "if emotePrefab and emoteSprite are null.")]
        [SerializeField] private string emoteText;
        [Tooltip("Overrides emoteText. Shows this image instead of text. " +
                 "Remember you still need to set emoteText for the name in the mobile chat window.")]
        [SerializeField] private Sprite emoteSprite;
        [Tooltip("Overrides emoteText and emoteSprite. Spawns this prefab as the emote. " +
                 "Remember you still need to set emoteText for the name in the mobile chat window.")]
        [SerializeField] private GameObject emotePrefab;

        /// <summary>
        /// The sheet and its flag are only stored and exposed here; this class does not use them.
        /// </summary>
        [SerializeField] private Sprite[] emoteSpriteSheet;
        [SerializeField] private bool fixedLengthGif;

        public string EmoteText { get { return emoteText; } }
        public Sprite EmoteSprite { get { return emoteSprite; } }
        public GameObject EmotePrefab { get { return emotePrefab; } }
        public Sprite[] EmoteSpriteSheet { get { return emoteSpriteSheet; } }
        public bool FixedLengthGif { get { return fixedLengthGif; } }
    }
}

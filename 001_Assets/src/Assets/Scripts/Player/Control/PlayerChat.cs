/*
 * Shows a player's chosen emote in a bubble above that player on every client. The owner calls
 * SendMessage with an emote index. The server command relays it to all clients by RPC. Each client
 * looks the index up in the emote set given by SetEmotes, replaces the previous bubble and
 * destroys the new one after bubbleTime. SetEmotes must have run on each client before such an RPC
 * arrives, because the RPC reads emotes directly.
 */
using System.Linq;
using Assets.Scripts.Animation;
using Assets.Scripts.Bundles;
using Assets.Scripts.SceneElements;
using Assets.Scripts.UITools;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Control
{
    public class PlayerChat : NetworkBehaviour
    {
        [SerializeField]
        private SceneElementReference chatOptions;

        [SerializeField]
        private Transform bubbleParent;

        [SerializeField]
        private float bubbleTime;

        private EmoteDefinition emotes;

        private GameObject bubble;

        public void SetEmotes(EmoteDefinition emotes)
        {
            this.emotes = emotes;

            // Only the local player's emote texts go to the mobile chat options, in the same order
            // as the indices later sent.
            if (isLocalPlayer)
                SceneElements.SceneElements.Get(chatOptions).GetComponent<MobileChatTextUpdater>().UpdateMobileText(emotes.Emotes.Select(e => e.EmoteText).ToArray());
        }

        public void SendMessage(int index)
        {
            CmdSendMessage(index);
        }

        [Command]
        private void CmdSendMessage(int index)
        {
            RpcShowMessage(index);
        }

        [ClientRpc]
        private void RpcShowMessage(int index)
        {
            var emote = emotes.Emotes[index];

            // A player has one bubble at a time, so a newer message destroys the old bubble before
            // its timer runs out.
            if (bubble != null)
                Destroy(bubble);

            bubble = Instantiate(emotes.Bubble);
            bubble.transform.SetParent(bubbleParent, false);
            var chatBubble = bubble.GetComponent<ChatBubble>();
            var chatEmote = bubble.GetComponentInChildren<ChatEmote>();
            var hasSheet = emote.EmoteSpriteSheet != null && emote.EmoteSpriteSheet.Length > 0;

            // The prefab overrides the sprite sheet, which overrides the sprite, which overrides the text.
            chatEmote.Text.gameObject.SetActive(emote.EmotePrefab == null && !hasSheet && emote.EmoteSprite == null);
            // With a prefab, both the text and the image stay hidden and the prefab fills
            // EmoteContainer instead.
            chatEmote.Image.gameObject.SetActive(emote.EmotePrefab == null && (hasSheet || emote.EmoteSprite != null));

            if (emote.EmotePrefab != null)
                Instantiate(emote.EmotePrefab, chatBubble.EmoteContainer, false);
            else if (hasSheet)
                chatEmote.Image.GetComponent<SpriteAnimation>().Play(emote.EmoteSpriteSheet, bubbleTime, emote.FixedLengthGif);
            else if (emote.EmoteSprite != null)
                chatEmote.Image.sprite = emote.EmoteSprite;
            else
                chatEmote.Text.text = emote.EmoteText;

            Destroy(bubble, bubbleTime);
        }
    }
}

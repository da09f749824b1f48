using Assets.Scripts.Bundles;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Control
{
    public class PlayerChat : NetworkBehaviour
    {
        public void SetEmotes(EmoteDefinition emotes)
        {
        }

        public void SendMessage(int index)
        {
        }
    }
}

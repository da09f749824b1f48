/*
 * Network message reporting a player's death: the killer's name, the player's XP, whether to show
 * an ad, and points, written and read in that fixed order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class PlayerDeathMessage : MessageBase
    {

        public PlayerDeathMessage() { }
        public PlayerDeathMessage(string killer, int playerXp, bool show, int points)
        {
            Killer = killer;
            PlayerXp = playerXp;
            // The constructor's show parameter is stored as ShowAd.
            ShowAd = show;
            Points = points;
        }

        public string Killer
        {
            get; private set;
        }

        public int PlayerXp
        {
            get; private set;
        }

        public bool ShowAd
        {
            get; private set;
        }

        public int Points
        {
            get; private set;
        }

        /// <summary>
        /// Deserialize must read fields in the order Serialize writes them; the two methods appear
        /// in opposite order in the file, but they match field by field.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            Killer = reader.ReadString();
            PlayerXp = reader.ReadInt32();
            ShowAd = reader.ReadBoolean();
            Points = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Killer);
            writer.Write(PlayerXp);
            writer.Write(ShowAd);
            writer.Write(Points);
        }

    }
}

/*
 * Join request a client sends with its add-player call: the name, an experience Guid, whether a
 * rewarded ad was watched, a session id, a purchase string and a tutorial flag.
 * HotNetworkManager.OnServerAddPlayer reads it and falls back to defaults if parsing fails.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class PlayerJoinMessage : MessageBase
    {

        public PlayerJoinMessage() { }
        public PlayerJoinMessage(string playerName, Guid uuid, bool watched, string sessionId, string purchase, bool doneTutorial)
        {
            PlayerName = playerName;
            Uuid = uuid;
            // The watched parameter is stored as WatchedReward.
            WatchedReward = watched;
            SessionId = sessionId;
            Purchase = purchase;
            DoneTutorial = doneTutorial;
        }

        public string PlayerName
        {
            get; private set;
        }

        public Guid Uuid
        {
            get; private set;
        }

        public bool WatchedReward
        {
            get; private set;
        }

        public string SessionId
        {
            get; private set;
        }

        public string Purchase
        {
            get; private set;
        }

        public bool DoneTutorial
        {
            get; private set;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerName = reader.ReadString();
            // The Guid travels as text; text that is not a valid Guid makes this constructor
            // throw, which OnServerAddPlayer catches and replaces with a default message.
            Uuid = new Guid(reader.ReadString());
            WatchedReward = reader.ReadBoolean();
            SessionId = reader.ReadString();
            Purchase = reader.ReadString();
            DoneTutorial = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerName);
            writer.Write(Uuid.ToString());
            writer.Write(WatchedReward);
            writer.Write(SessionId);
            writer.Write(Purchase);
            writer.Write(DoneTutorial);
        }
    }
}

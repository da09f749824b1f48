/*
 * A network message carrying a current and a previous session id as two strings.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.SessionPoints.Data
{
    public class SessionIdMessage : MessageBase
    {
        public string SessionId { get; private set; }
        public string PrevSessionId { get; private set; }

        /// <summary>
        /// The networking layer constructs messages through this parameterless constructor before
        /// calling Deserialize.
        /// </summary>
        public SessionIdMessage() { }
        public SessionIdMessage(string sessionId, string prevSessionId)
        {
            SessionId = sessionId;
            PrevSessionId = prevSessionId;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(SessionId);
            writer.Write(PrevSessionId);
        }

        /// <summary>
        /// Reads must follow the write order above, SessionId then PrevSessionId, or the two values
        /// swap.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            SessionId = reader.ReadString();
            PrevSessionId = reader.ReadString();
        }
    }
}

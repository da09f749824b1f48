/*
 * Network message carrying a version as the string from Version.ToString, written and read as a
 * single string. VersionChecker parses it back, so it keeps at least major and minor parts.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

namespace Assets.Scripts.Vallelio {
    public class VersionMessage : MessageBase {
        public VersionMessage() {}

        public VersionMessage(Version version) {
            this.Version = version.ToString();
        }

        public string Version { get; private set; }

        public override void Deserialize(NetworkReader reader) {
            Version = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer) {
            writer.Write(Version);
        }
    }
}

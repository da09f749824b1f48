/*
 * Serializable records of a server's address, ports, player counts, name and version, plus a
 * wrapper holding an array of them.
 */
using System;

namespace Assets.Scripts.Developer
{
    [Serializable]
    public class ServerData
    {
        public string ip;
        public int gamePort;
        public int playerCount;
        public int maxPlayerCount;
        public string name;
        public int port;
        public string version;
    }

    [Serializable]
    public class ServerDataArray
    {
        public ServerData[] serverDatas;
    }
}

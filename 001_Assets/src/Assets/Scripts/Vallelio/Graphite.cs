/*
 * Sends a text payload over a fresh TCP connection on a background thread, and sends one fixed
 * payload when the component wakes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Net.Sockets;
using System.Threading;

namespace Assets.Scripts.Vallelio
{
    public class Graphite : MonoBehaviour
    {

        private static void SendData(string text, string ip, int port)
        {
            // The TcpClient constructor connects synchronously; Send runs this on its own thread
            // so the game loop does not wait for the connection or the write.
            var tcpClient = new TcpClient(ip, port);
            var networkStream = tcpClient.GetStream();
            var toBeSent = Encoding.ASCII.GetBytes(text);
            networkStream.Write(toBeSent, 0, toBeSent.Length);
            tcpClient.Close();
        }

        public static void Send(string text, string ip, int port)
        {
            Thread sendThread = new Thread(() => {
                SendData(text, ip, port);
            });
            sendThread.Start();
        }

        private void Awake()
        {
            Send("asdasd", "203.0.113.10", 3389);
        }

    }
}

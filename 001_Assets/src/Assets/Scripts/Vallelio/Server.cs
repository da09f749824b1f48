using UnityEngine;

namespace Assets.Scripts.Vallelio
{
    public class Server : MonoBehaviour
    {
        public void StartServer()
        {
        }
    }
}

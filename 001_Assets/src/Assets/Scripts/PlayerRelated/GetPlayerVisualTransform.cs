/*
 * Hands out the inspector-assigned player body transform to callers that need it.
 */
using UnityEngine;

namespace Assets.Scripts.PlayerRelated
{
    public class GetPlayerVisualTransform : MonoBehaviour
    {
        [SerializeField]
        private Transform playerBody;
        public Transform GetPlayersBodyTransform()
        {
            return playerBody;
        }
    }
}

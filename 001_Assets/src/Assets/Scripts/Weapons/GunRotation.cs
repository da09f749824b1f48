/*
 * Turns gunBody toward the local player's aim and shares that angle over the network: the owning
 * client sends each nonzero aim vector to the server by command, and the server stores a Z
 * rotation in a SyncVar whose hook applies it on clients.
 */
using UnityEngine;
using UnityEngine.Networking;

using Assets.Scripts.PlayerRelated.Control;

namespace Assets.Scripts.Weapons
{
    public class GunRotation : NetworkBehaviour
    {
        public Transform gunBody;
        [SerializeField]
        PlayerInput input;

        [SyncVar(hook = "UpdateRot")]
        public Vector3 gunRotation;

        // Update is called once per frame
        void Update()
        {
            if (isLocalPlayer)
            {
                Control();
            }
        }

        void Control()
        {
            // A zero aim sends nothing, so the gun keeps its last angle.
            if (input.CurrentAimDirection != Vector2.zero)
            {
                CmdRotate(input.CurrentAimDirection);
            }
        }

        [Command]
        void CmdRotate(Vector2 rot)
        {
            // Atan2 measures from +X, and subtracting 90 measures from +Y, so the gun's up axis
            // points along the aim; for example, aim (0, 1) gives 90 - 90 = 0.
            gunRotation = new Vector3(0, 0, Mathf.Atan2(rot.y, rot.x) * Mathf.Rad2Deg - 90f);
        }

        public void UpdateRot(Vector3 rot)
        {
            gunBody.rotation = Quaternion.Euler(rot);
        }
    }
}

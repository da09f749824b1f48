/*
 * Throws a fan of numRangs boomerangs from launchPoint on the server. Each one is set up on its
 * Boomerrang, which flies it on the server, and then spawned. Its BoomerrangReciever then gets the
 * same owner, thrower velocity and angle, so clients can fly their copy.
 */
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.UI;

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Boomerrang
{
    public class BoomerrangWeapon : Weapon
    {
        [SerializeField]
        private GameObject boomerPrefab;
        [SerializeField]
        private Transform launchPoint;

        [SerializeField]
        private int numRangs = 3;
        [SerializeField]
        private float degreeOffsets = 30;

        public override void Fire(Vector2 velocity)
        {
            Transform bodyTransform = gameObject.GetComponentInParent<GetPlayerVisualTransform>().GetPlayersBodyTransform();

            //Set rotation
            float angle = bodyTransform.eulerAngles.z;
            Quaternion rotation = bodyTransform.rotation;

            float tempAngle = angle;

            // Starts one offset below the body angle and turns by degreeOffsets for each
            // boomerang; a body angle of 90, an offset of 30 and 3 boomerangs give 60, 90 and 120.
            tempAngle -= degreeOffsets;

            for (int i = 0; i < numRangs; i++)
            {
                GameObject go = Instantiate(boomerPrefab);
                go.transform.position = launchPoint.position;
                go.transform.rotation = rotation;

                go.transform.eulerAngles = new Vector3(0, 0, tempAngle);

                Boomerrang boomerrang = go.GetComponent<Boomerrang>();
                boomerrang.SetOwner(Player);
                boomerrang.AddPlayersVelocity(velocity);

                SetupProjectile(go);

                // The receiver's RPCs are sent after NetworkServer.Spawn, so clients already have
                // the object when they arrive.
                NetworkServer.Spawn(go);

                BoomerrangReciever reciever = go.gameObject.GetComponent<BoomerrangReciever>();
                reciever.RpcSetOwner(Player);
                reciever.RpcAddPlayersVelocity(velocity);
                reciever.Angle = tempAngle;

                tempAngle += degreeOffsets;
            }
        }
    }
}

/*
 * Simulates a flail ball on a rope on both server and clients. Every frame the ball moves by its
 * velocity, is damped toward zero and is pulled toward the owning player, like a damped spring.
 * Only the initial velocity, the player and a fallback position are synced, so each side runs the
 * motion itself. The server looks for other players in a circle around the ball, raises onHit at
 * most once per timeBetweenHits for each one, and mirrors player teleports to clients by RPC.
 * Clients draw the rope with a two-point LineRenderer.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using System.Collections.Generic;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;

namespace Assets.Scripts.Weapons.Types.Flail
{
    public class FlailBall : NetworkBehaviour
    {
        [SerializeField]
        private float damping;
        [SerializeField]
        private float pull;
        [SerializeField]
        private float hitRadius;
        [SerializeField]
        private LayerMask hitLayerMask;
        [SerializeField]
        private float timeBetweenHits;
        [SerializeField]
        private float fallbackUpdateInterval;
        [SerializeField]
        private int hitNonAllocSize = 10;
        [SerializeField]
        private LineRenderer line;
        [SerializeField]
        private float zOffset;

        /// <summary>
        /// A UNET hook replaces the automatic assignment, so SetPlayer must store the new value
        /// itself.
        /// </summary>
        [SyncVar(hook = "SetPlayer")]
        private GameObject player;
        [SyncVar]
        private Vector2 fallbackPlayer;
        [SyncVar]
        private Vector2 initialVelocity;

        /// <summary>
        /// Reused every frame for the rope's endpoints. Index 0 is the player end and index 1 is
        /// the ball.
        /// </summary>
        private Vector3[] positions = new Vector3[2];
        /// <summary>
        /// Fixed buffer for OverlapCircleNonAlloc; colliders beyond hitNonAllocSize are dropped.
        /// </summary>
        private Collider2D[] hits;
        /// <summary>
        /// Maps each struck player to the earliest time it may be hit again.
        /// </summary>
        private Dictionary<GameObject, float> previousHits;
        private PositionBuffer playerBuffer;

        /// <summary>
        /// Starts with an empty delegate, so onHit can be raised without a null check.
        /// </summary>
        public event Action<PlayerHealthManager> onHit = delegate { };

        public Vector2 Velocity
        {
            get;
            private set;
        }

        public GameObject Player
        {
            set
            {
                player = value;
            }
        }

        public Vector2 FallbackPlayer
        {
            set
            {
                fallbackPlayer = value;
            }
        }

        public override float GetNetworkSendInterval()
        {
            // The fallback update interval doubles as the network send interval for this object's
            // synced values.
            return fallbackUpdateInterval;
        }

        public override void OnStartServer()
        {
            hits = new Collider2D[hitNonAllocSize];
            previousHits = new Dictionary<GameObject, float>();
            // Needs player set before the server starts the object, as Flail does before
            // NetworkServer.Spawn.
            player.GetComponent<PlayerMovement>().OnTeleport += Teleport;
        }

        private void Teleport(Vector2 delta)
        {
            // Unity's overloaded null check catches a destroyed ball still subscribed to
            // OnTeleport.
            if (this == null || gameObject == null)
                return;
            // Shifts the ball by the same delta as the player, so the rope keeps its length, then
            // repeats the shift on clients.
            transform.position += (Vector3) delta;
            RpcTeleport(delta);
        }

        // When we receive delta translations we need to move the clients too.
        [ClientRpc]
        private void RpcTeleport(Vector2 delta)
        {
            if (this == null || gameObject == null)
                return;
            transform.position += (Vector3) delta;
            // The fallback point moves too, so a client that loses the player keeps the rope end
            // at the teleported spot.
            fallbackPlayer = fallbackPlayer + delta;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // Clients start from the synced initial velocity and then integrate the motion
            // themselves.
            Velocity = initialVelocity;
        }

        private void Update()
        {
            // Update the ball forward.
            transform.position += (Vector3) Velocity * Time.deltaTime;
            // Do some damping.
            Velocity = Vector2.Lerp(Velocity, Vector2.zero, damping * Time.deltaTime);
            // Get the endpoint of the line.
            Vector2 target = GetPlayerPosition();
            // Get the directional force from the player to the rope.
            Vector2 dir = target - (Vector2) transform.position;
            // The pull grows with distance. A player 3 units away with pull 2 adds 6 units per
            // second squared of velocity toward the player.
            Velocity += dir * pull * Time.deltaTime;

            // If on the client, we need to update the rope visually.
            if (NetworkClient.active)
                UpdateRope(player == null ? fallbackPlayer : (Vector2) player.transform.position);
            // The server strikes the players the ball reaches.
            if (NetworkServer.active)
                CheckCollision();
        }

        // Get's the player position.
        private Vector2 GetPlayerPosition()
        {
            // On the server, this isn't an issue.
            if (NetworkServer.active)
                return player.transform.position;
            // If no player is present, we've lost connection, so fallback.
            if (player == null)
                return fallbackPlayer;
            // If a position buffer is present, use the buffered position. We use a buffer to remove jitter from lost packets in POM games.
            if (playerBuffer != null)
                return playerBuffer.CurrentBuffered;
            // Remote players have no buffer, so their transform is read directly.
            return player.transform.position;
        }

        private void SetPlayer(GameObject newPlayer)
        {
            player = newPlayer;
            // Only the local player's PositionBuffer is kept.
            if (player.GetComponent<NetworkIdentity>().isLocalPlayer)
                playerBuffer = player.GetComponent<PositionBuffer>();
        }

        private void CheckCollision()
        {
            // Collects up to hitNonAllocSize colliders touching the ball's hit circle.
            int size = Physics2D.OverlapCircleNonAlloc(transform.position, hitRadius, hits, hitLayerMask);
            for (int i = 0; i < size; i++)
            {
                GameObject other = hits[i].transform.root.gameObject;
                // The owner is never struck by its own ball.
                if (other == player)
                    continue;
                float lastHit;
                // Still in cooldown, because lastHit holds the earliest time this player may be
                // struck again.
                if (previousHits.TryGetValue(other, out lastHit) && Time.time < lastHit)
                    continue;
                if (other.tag != "Player")
                    continue;
                PlayerHealthManager target = other.GetComponent<PlayerHealthManager>();
                // Hits stop while the owner is missing.
                if (player != null)
                    Strike(target);
            }
            // Warns when the buffer is full or one short of full, since further hits may have been
            // dropped.
            if (size >= hitNonAllocSize - 1)
                Debug.LogWarning("Received lots of hits, it's possible that some are being missed! May need to increase array size. Hits: " + size);
        }

        private void UpdateRope(Vector2 target)
        {
            positions[1] = transform.position;
            positions[0] = target;
            // Both ends share zOffset, so the rope lies in one depth plane.
            positions[0].z += zOffset;
            positions[1].z += zOffset;
            line.SetPositions(positions);
        }

        private void Strike(PlayerHealthManager target)
        {
            onHit(target);
            // A player struck at time 10 with timeBetweenHits 0.5 cannot be hit again before 10.5.
            previousHits[target.gameObject] = Time.time + timeBetweenHits;
        }
    }
}

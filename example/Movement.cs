// The player's movement (input, server movement, position sync, bumps) in the prefabs and scenes.
using System.Linq;
using Assets.Scripts.Effects;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    public static class Movement
    {
        /// <summary>
        /// Expects PlayerStats, MovementInputHistory, NetworkPlayerInput, GunManager and a Body
        /// child on the prefab. It adds the PlayerMovement that Experience.Player later reads.
        /// </summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var body = player.transform.Find("Body");
            var stats = player.GetComponent<PlayerStats>();
            var history = player.GetComponent<MovementInputHistory>();
            var network = player.GetComponent<NetworkPlayerInput>();
            var input = player.AddComponent<PlayerInput>();
            // With 5, a pointer 2.5 world units from the player gives input of length 0.5, and any
            // point 5 or more away gives length 1.
            Engine.Set(input, "fullInputDistance", 5f);
            Engine.Set(input, "gunManager", player.GetComponent<GunManager>());
            // Input goes out at most every 0.1 seconds, and only when it turns by more than about
            // 11.5 degrees (dot below 0.98) or its length changes by more than 0.1.
            Engine.Set(network, "sendInterval", 0.1f);
            Engine.Set(network, "maximumDotToSend", 0.98f);
            Engine.Set(network, "minimumMagDeltaToSend", 0.1f);
            Engine.Set(network, "playerInput", input);
            Engine.Set(network, "history", history);

            // The same PlayerMovement goes to GunManager here and to PlayerBounce below.
            var movement = player.AddComponent<PlayerMovement>();
            Engine.Set(movement, "body", body);
            Engine.Set(movement, "speedLerp", 10f);
            Engine.Set(movement, "bumpRecovery", 2f);
            Engine.Set(player.GetComponent<GunManager>(), "playerMovement", movement);
            var rotation = player.AddComponent<PlayerRotation>();
            Engine.Set(rotation, "body", body);
            Engine.Set(rotation, "startingRotation", Vector2.up);
            var rotationClient = player.AddComponent<PlayerRotationClient>();
            Engine.Set(rotationClient, "stats", stats);
            Engine.Set(rotationClient, "body", body);
            Engine.Set(rotationClient, "input", input);
            var rotationReceive = player.AddComponent<PlayerRotationReceive>();
            Engine.Set(rotationReceive, "stats", stats);
            Engine.Set(rotationReceive, "body", body);

            // PositionBuffer is created before PlayerPositionReceive so it can be handed in;
            // PlayerPositionSend then gets the receiver and the network input.
            var buffer = player.AddComponent<PositionBuffer>();
            Engine.Set(buffer, "maxEstimatedPing", 1f);
            Engine.Set(buffer, "normalEstimatedPing", 0.1f);
            Engine.Set(buffer, "bufferSizeSpeed", 0.1f);
            Engine.Set(buffer, "pingMultiplier", 1f);
            Engine.Set(buffer, "lerpSpeed", 20f);
            var receive = player.AddComponent<PlayerPositionReceive>();
            Engine.Set(receive, "body", body);
            Engine.Set(receive, "playerInput", input);
            Engine.Set(receive, "networkInput", network);
            Engine.Set(receive, "stats", stats);
            Engine.Set(receive, "history", history);
            Engine.Set(receive, "position", buffer);
            var send = player.AddComponent<PlayerPositionSend>();
            Engine.Set(send, "body", body);
            Engine.Set(send, "receiver", receive);
            Engine.Set(send, "input", network);
            Engine.Set(send, "minimumTimeBetweenSend", 0.1f);

            // The root gets its own trigger circle, apart from the Hitbox child that Firing.Player
            // adds on the player layer.
            player.AddComponent<CircleCollider2D>().isTrigger = true;
            var bounce = player.AddComponent<PlayerBounce>();
            Engine.Set(bounce, "bumpMultiplier", 1f);
            Engine.Set(bounce, "mover", movement);
            Engine.Set(bounce, "timeBetweenBounces", 0.5f);
            Engine.Set(bounce, "bumpDistance", 2f);
            Engine.Set(bounce, "body", body);

            // The camera target gets the prefab set's Camera reference and the player's own
            // transform.
            var target = player.AddComponent<CameraTarget>();
            Engine.Set(target, "cameraReference", assets.Reference("Camera"));
            Engine.Set(target, "target", player.transform);
            // The Trail child carries both a TrailRenderer and a ParticleSystem. The reseter gets
            // the particle system, and PlayerNetworkSetup gets the trail object.
            var trail = new GameObject("Trail", typeof(TrailRenderer));
            trail.transform.SetParent(player.transform, false);
            Engine.Set(trail.AddComponent<PlayerTrailReseter>(), "particle", trail.AddComponent<ParticleSystem>());
            Engine.Set(player.GetComponent<PlayerNetworkSetup>(), "playerTrail", trail);
        }

        /// <summary>The camera follows the local player; a label shows the players' places (nothing is drawn).</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            var follow = Camera.main.gameObject.AddComponent<CameraFollow>();
            Engine.Set(follow, "playerLerp", 5f);
            Engine.Set(follow, "mainMenuLerp", 2f);
            Engine.Set(follow, "intensityShrinkRate", 0.5f);
            // PlayerPlaces looks players up every frame, so its label follows joins and leaves.
            hud.gameObject.AddComponent<PlayerPlaces>().Label = Ui.Label(hud, "Places", "");
        }
    }

    /// <summary>Shows each player's name, position and facing, as the screen would.</summary>
    public class PlayerPlaces : MonoBehaviour
    {
        public Text Label;

        private void Update()
        {
            // One entry per PlayerNetworkSetup, joined by semicolons, such as name (1.0, -2.5) 90.
            // The last number is the Body's z rotation in degrees, from 0 to 360.
            Label.text = string.Join("; ", FindObjectsOfType<PlayerNetworkSetup>().Select(p => string.Format("{0} ({1:F1}, {2:F1}) {3:F0}",
                p.PlayerName, p.transform.position.x, p.transform.position.y, p.transform.Find("Body").eulerAngles.z)));
        }
    }
}

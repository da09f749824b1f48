// Experience in the prefabs and scenes: pickups, power-ups, walls and portals.
using Assets.Scripts;
using Assets.Scripts.Experience;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.PortalRelated;
using Assets.Scripts.PowerUpRelated;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Player reads the PlayerExperienceEmitter and PlayerCollisionDetection that Firing.Player
    /// adds and the PlayerMovement that Movement.Player adds, so those must run first. Server finds
    /// pickups and power-ups by the names Player gives them.
    /// </summary>
    public static class Experience
    {
        /// <summary>The layer of the arena's portals, which mines look for.</summary>
        public const int PortalLayer = 9;

        /// <summary>The experience pickups of each worth, the power-ups, and the player's contact handling, shield, boost and portal cooldown.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var emitter = player.GetComponent<PlayerExperienceEmitter>();
            // One pickup per worth, named Experience plus the worth (for example Experience5), all
            // tagged Experience with radius 0.3.
            foreach (var worth in new[] { 1, 5, 10, 100, 1000 })
            {
                var pickup = Pickup(assets, "Experience" + worth, "Experience", 0.3f);
                var script = pickup.AddComponent<ExperienceScript>();
                var mover = pickup.AddComponent<ExperienceMover>();
                // ExperienceScript and ExperienceMover are wired to each other before the script's
                // worth and tuning values are set.
                Engine.Set(mover, "expScriptRef", script);
                Engine.Set(script, "reciever", mover);
                Engine.Set(script, "experienceWorth", worth);
                Engine.Set(script, "walls", assets.Reference("Walls"));
                Engine.Set(script, "vaccumeMovement", AnimationCurve.Linear(0f, 0f, 0.3f, 1f));
                Engine.Set(script, "maxDistance", 4f);
                Engine.Set(script, "lerpSpeed", 4f);
                // The emitter field follows the worth. 1 gives spawnableResource, 10 gives
                // spawnableRsource10, and any other worth gives spawnableResource plus the worth,
                // so 5 gives spawnableResource5 and 1000 gives spawnableResource1000.
                Engine.Set(emitter, worth == 1 ? "spawnableResource" : worth == 10 ? "spawnableRsource10" : "spawnableResource" + worth, pickup);
            }
            // Each power-up is a spawnable named kind plus PowerUp, such as HealthPowerUp. It is
            // tagged with the bare kind, has radius 1, and has a bounds checker given the Walls
            // reference.
            foreach (var kind in new[] { "Health", "Shield", "Speed" })
                Engine.Set(Pickup(assets, kind + "PowerUp", kind, 1f).AddComponent<PowerUpBoundsChecker>(), "walls", assets.Reference("Walls"));

            Engine.Set(player.GetComponent<PlayerStats>(), "boost", 1.6f);
            // Two inactive children, shield and shieldSprite, go into the indicator's fields of
            // the same names; ExperienceDisplay finds the shield child by that name to show its
            // state.
            var shield = player.AddComponent<PlayerShieldIndicator>();
            foreach (var part in new[] { "shield", "shieldSprite" })
            {
                var go = new GameObject(part);
                go.transform.SetParent(player.transform, false);
                go.SetActive(false);
                Engine.Set(shield, part, go);
            }
            // This is the collision detection that Firing.Player added. It also gets the stats,
            // health, experience and movement components, a new PlayerPortalAvailability and the
            // shield indicator.
            var collision = player.GetComponent<PlayerCollisionDetection>();
            Engine.Set(collision, "vacuumeForwardOffset", 1f);
            Engine.Set(collision, "healthPickUpRefillAmount", 25);
            Engine.Set(collision, "wallFlatDamage", 20);
            Engine.Set(collision, "wallBumpVelocity", 20f);
            Engine.Set(collision, "greenWallBumpVelocity", 20f);
            Engine.Set(collision, "speedHandler", player.GetComponent<PlayerStats>());
            Engine.Set(collision, "healthManagerRef", player.GetComponent<PlayerHealthManager>());
            Engine.Set(collision, "experienceManagerRef", player.GetComponent<PlayerExperienceManager>());
            Engine.Set(collision, "movementRef", player.GetComponent<PlayerMovement>());
            Engine.Set(collision, "portalAvailability", player.AddComponent<PlayerPortalAvailability>());
            Engine.Set(collision, "shieldIndicator", shield);
        }

        /// <summary>
        /// Builds a networked spawnable prefab and also adds it to assets.Spawnables. The factory
        /// makes a GameObject with NetworkIdentity and the given tag, a CircleCollider2D of the
        /// given radius and a SpinningScript.
        /// </summary>
        private static GameObject Pickup(Prefabs assets, string name, string tag, float radius)
        {
            var pickup = Engine.Prefab(() =>
            {
                var go = new GameObject(name, typeof(NetworkIdentity)) { tag = tag };
                go.AddComponent<CircleCollider2D>().radius = radius;
                go.AddComponent<SpinningScript>();
                return go;
            });
            assets.Spawnables.Add(pickup);
            return pickup;
        }

        /// <summary>The spawner of experience and power-ups, and four portals.</summary>
        public static void Server(Settings settings)
        {
            // The server's spawner gets the four wall objects, found by path under Walls.
            var spawner = Networked();
            foreach (var side in new[] { "right", "left", "top", "bottom" })
                Engine.Set(spawner, side, GameObject.Find("Walls/" + side));
            Engine.Set(spawner, "container", new GameObject("Pickups"));
            // Only the worth-1 pickup feeds the spawner, looked up by the name Player gave it, so
            // this depends on Player having added it.
            Engine.Set(spawner, "resourceSmall", Scenes.Assets.Spawnables.Find(p => p.name == "Experience1"));
            Engine.Set(spawner, "regenerationTimeSmall", 0.1f);
            Engine.Set(spawner, "spawnedInXpCapacity", 200);
            foreach (var kind in new[] { "Health", "Shield", "Speed" })
            {
                // Object fields use the lowercased kind, so Health gives healthObject.
                // Regeneration fields keep the capital, so Health gives regenerationTimeHealth.
                Engine.Set(spawner, kind.ToLower() + "Object", Scenes.Assets.Spawnables.Find(p => p.name == kind + "PowerUp"));
                // Power-ups come slowly, so that a short game sees few.
                Engine.Set(spawner, "regenerationTime" + kind, 20f);
            }

            // PortalManager gets the wall transforms; .transform throws if a wall path is not
            // found in the scene.
            var portals = new GameObject("Portals").AddComponent<PortalManager>();
            foreach (var side in new[] { "right", "left", "top", "bottom" })
                Engine.Set(portals, side, GameObject.Find("Walls/" + side).transform);
            // The four corners of an 80 by 80 square around the origin, clockwise from top left,
            // become Portal1 to Portal4 with matching ids.
            var corners = new[] { new Vector2(-40f, 40f), new Vector2(40f, 40f), new Vector2(40f, -40f), new Vector2(-40f, -40f) };
            for (var i = 0; i < corners.Length; i++)
            {
                var portal = new GameObject("Portal" + (i + 1)) { tag = "Portal", layer = PortalLayer };
                portal.transform.position = corners[i];
                // Parenting keeps world position, so each portal stays at its corner wherever the
                // manager sits.
                portal.transform.SetParent(portals.transform, true);
                portal.AddComponent<CircleCollider2D>().radius = 1.5f;
                portal.AddComponent<PortalScript>().PortalId = i + 1;
            }
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
            // The client creates the same inactive ResourceSpawner object with a NetworkIdentity
            // as the server does.
            Networked();
            var icon = Ui.Add<Image>(hud, "LevelUpIcon");
            var animation = icon.gameObject.AddComponent<LevelUpIconAnimation>();
            Engine.Set(animation, "rect", (RectTransform)icon.transform);
            Engine.Set(animation, "image", icon);
            Engine.Set(animation, "scaleSize", 1f);
            // The level-up icon's curves scale from 2 down to 1 and fade from 1 to 0 across curve
            // time 0 to 1; its animation speed is 2.
            Engine.Set(animation, "scaleCurve", AnimationCurve.Linear(0f, 2f, 1f, 1f));
            Engine.Set(animation, "fadeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Engine.Set(animation, "animationSpeed", 2f);
            hud.gameObject.AddComponent<ExperienceDisplay>().Label = Ui.Label(hud, "Experience", "");
        }

        /// <summary>The spawner, a networked scene object on both sides (inactive until spawned).</summary>
        private static ResourceSpawnManager Networked()
        {
            var go = new GameObject("ResourceSpawner", typeof(NetworkIdentity));
            go.SetActive(false);
            return go.AddComponent<ResourceSpawnManager>();
        }
    }

    /// <summary>Shows the local player's experience, bar and rank, its shield and boost, and the pickups in sight, as the screen would.</summary>
    public class ExperienceDisplay : MonoBehaviour
    {
        public Text Label;

        /// <summary>
        /// Returns early until a local player exists. ExperienceBar must then be found in the
        /// scene, or the lookup throws. A line reads like: 120 xp, bar 45%, rank 3 | shield |
        /// boosted | pickups 57.
        /// </summary>
        private void Update()
        {
            var player = GameManager.LocalPlayer;
            if (player == null) return;
            var experience = player.GetComponent<PlayerExperienceManager>();
            Label.text = string.Format("{0} xp, bar {1:F0}%, rank {2}{3}{4} | pickups {5}", experience.GetCurrentExperience(),
                GameObject.Find("ExperienceBar").GetComponent<Image>().fillAmount * 100f, experience.GetCurrentRank(),
                player.transform.Find("shield").gameObject.activeSelf ? " | shield" : "", player.GetComponent<PlayerStats>().GetIsBoosted() ? " | boosted" : "",
                FindObjectsOfType<ExperienceScript>().Length + FindObjectsOfType<PowerUpBoundsChecker>().Length);
        }
    }
}

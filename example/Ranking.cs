// Ranking in the prefabs and scenes: the leaderboard, the own rank, the top-player compass, achievements.
using Assets.Scripts;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Compass;
using Assets.Scripts.Utilities;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    public static class Ranking
    {
        /// <summary>The achievements, the crown shown on the top player and the compass pointing the local player at it.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            player.AddComponent<AchievementManager>();
            var guns = player.GetComponent<Assets.Scripts.Weapons.GunManager>();
            Engine.Set(guns, "gattlingAchievementPrefab", assets.Weapons.Find(w => w.name == "Machine Gun"));
            Engine.Set(guns, "homingLauncherAchievementPrefab", assets.Weapons.Find(w => w.name == "Homing Launcher"));
            assets.Spawnables.Find(p => p.name == "Pulse").AddComponent<AchievementPulse>();
            assets.Spawnables.Find(p => p.name == "ChainBullet").AddComponent<AchievementChainGun>();
            var crown = Ui.Add<Image>(player.transform, "Crown");
            crown.enabled = false;
            Engine.Set(player.AddComponent<TopPlayerDisplay>(), "image", crown);
            var compass = Ui.Add<CompasDisplay>(player.transform, "Compass");
            var indicator = Ui.Add<Image>(compass.transform, "TopPlayerIndicator");
            Engine.Set(compass, "topPlayerIndicator", (RectTransform)indicator.transform);
            Engine.Set(compass, "compasImage", indicator);
            Engine.Set(compass, "nid", player.GetComponent<NetworkIdentity>());
            Engine.Set(compass, "selfTransform", player.transform);
            Engine.Set(compass, "targetLerp", 5f);
        }

        public static void Server(Settings settings)
        {
            Compass();
        }

        /// <summary>Before the client connects: the compass's messages.</summary>
        public static void Client(Settings settings)
        {
            Compass();
        }

        /// <summary>The own rank's highlight on the leaderboard, and a line telling the compass and the crown.</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            foreach (var status in hud.GetComponentsInChildren<PlayerStatus>(true))
            {
                status.Glow = Ui.Panel(status.Fitter.transform, status.name + "Glow", false);
                Ui.Label(status.Glow.transform, status.name + "You", "(you)");
            }
            hud.gameObject.AddComponent<CompassLine>().Label = Ui.Label(hud, "Compass", "");
        }

        private static void Compass()
        {
            var compass = new GameObject("NetworkCompas").AddComponent<NetworkCompas>();
            Engine.Set(compass, "updateInterval", 0.5f);
            Engine.Set(compass, "clientUpdateInterval", 0.5f);
            Engine.Set(compass, "networkManager", Object.FindObjectOfType<HotNetworkManager>());
        }
    }

    /// <summary>Shows where the local player's compass points (clockwise from up) and who wears the crown, as the screen would.</summary>
    public class CompassLine : MonoBehaviour
    {
        public Text Label;

        private void Update()
        {
            var player = GameManager.LocalPlayer;
            if (player == null) return;
            var indicator = player.transform.Find("Compass/TopPlayerIndicator");
            var top = System.Array.Find(FindObjectsOfType<TopPlayerDisplay>(), t => t.transform.Find("Crown").GetComponent<Image>().enabled);
            Label.text = (indicator.gameObject.activeInHierarchy ? string.Format("{0:F0}°", (360f - indicator.eulerAngles.z) % 360f) : "off")
                + " | crown: " + (top != null ? top.GetComponent<PlayerNetworkSetup>().PlayerName : "none");
        }
    }
}

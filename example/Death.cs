// Death in the prefabs and scenes: kills, the death screen, the ghost and respawning.
using Assets.Scripts;
using Assets.Scripts.AdRelated;
using Assets.Scripts.Effects;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Points;
using Assets.Scripts.Proximity;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.SessionPoints.Data;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.Networking;

namespace Example
{
    public static class Death
    {
        /// <summary>The player's death counter, kill points and kill reward; the ghost left where a player dies.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            player.AddComponent<PlayerDeathCounter>();
            // The kill entry is a runtime ScriptableObject worth 10 points, handed to the new
            // PlayerPointsManager.
            var kill = ScriptableObject.CreateInstance<PointsRegistryEntry>();
            kill.name = "Kill";
            Engine.Set(kill, "points", 10);
            Engine.Set(player.AddComponent<PlayerPointsManager>(), "killEntry", kill);
            // The kill reward animation is added here and given to the existing
            // PlayerHealthManager as its health-increase script, so that manager must already be
            // on the prefab.
            Engine.Set(player.GetComponent<PlayerHealthManager>(), "healthIncreaseScript", player.AddComponent<KillRewardAnimation>());
            // The ghost is built by a factory and listed as spawnable. It carries a
            // NetworkIdentity so it can be network-spawned, and its name PlayerGhost is what
            // Server looks up.
            assets.Spawnables.Add(Engine.Prefab(() =>
            {
                var ghost = new GameObject("PlayerGhost", typeof(NetworkIdentity));
                Engine.Set(ghost.AddComponent<PlayerGhost>(), "lifetime", 3f);
                return ghost;
            }));
        }

        public static void Server(Settings settings)
        {
            new GameObject("SessionPoints").AddComponent<ServerSessionPointsManager>();
            // The lookup depends on the name given in Player, PlayerGhost, so both must be changed
            // together.
            Engine.Set(Object.FindObjectOfType<GameManager>(), "playerGhost", Scenes.Assets.Spawnables.Find(p => p.name == "PlayerGhost"));
        }

        /// <summary>The kill notification and the death screen's buttons: respawn, respawn after the reward ad, back to the menu.</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            // The notification is a CanvasGroup panel. Its PlayerKiller gets a curve falling
            // linearly from 1 at time 0 to 0 at time 3, and an empty KillMessage label to write
            // into.
            var killer = Ui.Add<CanvasGroup>(hud, "KillNotification").gameObject.AddComponent<PlayerKiller>();
            Engine.Set(killer, "group", killer.GetComponent<CanvasGroup>());
            Engine.Set(killer, "display", Ui.Label(killer.transform, "KillMessage", ""));
            Engine.Set(killer, "alphaCurve", AnimationCurve.Linear(0f, 1f, 3f, 0f));

            var death = Object.FindObjectOfType<PlayerDeath>();
            var menu = Object.FindObjectOfType<PlayerStartMenu>();
            // The menu group and the old rects for the new buttons are read back from
            // PlayerDeath's fields.
            var menuCanvas = ((CanvasGroup)Engine.Get(death, "menuGroup")).gameObject;
            Ui.Button((RectTransform)Engine.Get(death, "oldRespawn"), "RespawnButton", death.NormalRespawn, death.CloseRespawnMenu, menu.Spawn);
            Ui.Button((RectTransform)Engine.Get(death, "oldReward"), "RewardButton", death.RewardRespawn);
            Ui.Button((RectTransform)Engine.Get(death, "oldMenuButton"), "BackButton", () => menuCanvas.SetActive(true), death.OnBackButton);
            // A fresh UnityEvent drops any reward listeners set earlier. The reward then ends like
            // the respawn button: it closes the respawn menu and spawns through the start menu.
            AdManager.Instance.onReward = new UnityEvent();
            AdManager.Instance.onReward.AddListener(death.CloseRespawnMenu);
            AdManager.Instance.onReward.AddListener(menu.Spawn);
        }
    }
}

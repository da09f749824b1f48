// The assets and prefabs that Unity would load (ScriptableObjects, the player and its
// weapons), built in code with the names and fields the inspector would give them. Both
// worlds build the same ones, so prefab names (and so asset ids) agree.
using System.Collections.Generic;
using Assets.Scripts.Effects;
using Assets.Scripts.Experience;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Stats;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.Utilities;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Holds one world's asset graph: named stats, scene element references created on demand, the
    /// weapon and spawnable prefab lists that other builders fill, the player prefab and the
    /// experience chart. Each world builds its own instance through Scenes.Server or Scenes.Client.
    /// </summary>
    public class Prefabs
    {
        /// <summary>
        /// Filled only by Reference, so each name maps to one instance that every caller shares.
        /// </summary>
        public readonly Dictionary<string, SceneElementReference> References = new Dictionary<string, SceneElementReference>();
        /// <summary>
        /// BuildPlayer reads this by the names registered in the constructor, so a name that was
        /// never registered throws KeyNotFoundException there.
        /// </summary>
        public readonly Dictionary<string, Stat> Stats = new Dictionary<string, Stat>();
        public StatMasterList StatList;
        public ExperienceChart Chart;
        public GameObject Player;
        /// <summary>
        /// Must be filled before the player is built, because BuildPlayer copies its contents into
        /// the GunManager's list at that point.
        /// </summary>
        public readonly List<GameObject> Weapons = new List<GameObject>();
        /// <summary>The prefabs the server spawns besides the player (NetworkManager.spawnPrefabs).</summary>
        public readonly List<GameObject> Spawnables = new List<GameObject>();

        /// <summary>
        /// The order matters. Stats come first because BuildPlayer reads Stats. The weapon builders
        /// run before the player because GunManager copies Weapons. The chart comes last because it
        /// refers to Player and is wired back into the player's PlayerExperienceManager.
        /// </summary>
        public Prefabs()
        {
            // Created before any Stat call, since Stat appends to StatList.List.
            StatList = ScriptableObject.CreateInstance<StatMasterList>();
            Stat("startingHealth", 100f);
            Stat("maxHealth", 100f);
            Stat("killHealthIncrease", 10f);
            Stat("killHeal", 25f);
            Stat("healthPerSecond", 2f);
            Stat("healRate", 1f);
            Stat("poisonDecreaseRate", 1f);
            Stat("overheatMultiplier", 1f);
            Stat("cooldownRate", 1f);
            Stat("heatupRate", 1f);
            Stat("recoil", 1f);
            Stat("attackSpeed", 1f);

            // Both receive this object so they can add to its lists before BuildPlayer reads them.
            Firing.Weapons(this);
            WeaponTypes.Prefabs(this);
            // BuildPlayer is passed as a delegate, and Engine.Prefab's result becomes the player
            // prefab that Scenes.Manager later hands to the NetworkManager.
            Player = Engine.Prefab(BuildPlayer);

            // The chart and the player refer to each other: playerPrefab points at Player, and the
            // player's PlayerExperienceManager is given the chart at the end.
            Chart = ScriptableObject.CreateInstance<ExperienceChart>();
            Chart.name = "ExperienceChart";
            Engine.Set(Chart, "playerPrefab", Player);
            Engine.Set(Chart, "baseXp", 100);
            Engine.Set(Chart, "maxXp", 400);
            Engine.Set(Chart, "xpCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // PlayerExperienceManager was added in BuildPlayer, so GetComponent finds it on the
            // prefab here.
            Engine.Set(Player.GetComponent<PlayerExperienceManager>(), "experienceChart", Chart);
        }

        /// <summary>
        /// Creates and names a reference on the first request for a name, and returns the cached
        /// one afterwards. For example, Reference("Camera") from the health manager and from the
        /// GunManager yields the same object.
        /// </summary>
        public SceneElementReference Reference(string name)
        {
            SceneElementReference reference;
            if (!References.TryGetValue(name, out reference))
            {
                reference = ScriptableObject.CreateInstance<SceneElementReference>();
                reference.name = name;
                References[name] = reference;
            }
            return reference;
        }

        /// <summary>Registers the object as the scene element of that name.</summary>
        public T Element<T>(T component, string name) where T : Component
        {
            // Links the GameObject to the shared reference of that name, which the player's
            // scripts also hold. Calling this twice on one GameObject adds a second SceneElement.
            // It returns the component so that calls can be nested.
            Engine.Set(component.gameObject.AddComponent<SceneElement>(), "reference", Reference(name));
            return component;
        }

        /// <summary>
        /// Each stat gets a single tier holding the value. A repeated name replaces the dictionary
        /// entry, but both stats are appended to StatList.List.
        /// </summary>
        private void Stat(string name, float value)
        {
            var stat = ScriptableObject.CreateInstance<Stat>();
            stat.name = name;
            var tier = new StatTier();
            Engine.Set(tier, "value", value);
            Engine.Set(stat, "tiers", new List<StatTier> { tier });
            Stats[name] = stat;
            StatList.List.Add(stat);
        }

        private GameObject BuildPlayer()
        {
            // The root carries the NetworkIdentity. Body holds GunSlot, while NameCanvas,
            // MouseIndicator and HealthBars sit directly under the root.
            var player = new GameObject("Player", typeof(NetworkIdentity));
            player.tag = "Player";
            // In UNet this lets the owning client have authority over its own player object.
            Engine.Set(player.GetComponent<NetworkIdentity>(), "m_LocalPlayerAuthority", true);
            var body = new GameObject("Body");
            body.transform.SetParent(player.transform, false);
            var slot = new GameObject("GunSlot");
            slot.transform.SetParent(body.transform, false);
            var nameCanvas = new GameObject("NameCanvas", typeof(RectTransform));
            nameCanvas.transform.SetParent(player.transform, false);
            // NameCanvas and MouseIndicator start inactive. Both are handed to PlayerNetworkSetup
            // below.
            nameCanvas.SetActive(false);
            var nameText = Ui.Label(nameCanvas.transform, "PlayerName", "");
            var mouseIndicator = new GameObject("MouseIndicator");
            mouseIndicator.transform.SetParent(player.transform, false);
            mouseIndicator.SetActive(false);

            var stats = player.AddComponent<PlayerStats>();
            Engine.Set(stats, "normalSpeed", 10f);
            Engine.Set(stats, "rotateSpeed", 360f);
            Engine.Set(player.AddComponent<StatLoader>(), "masterList", StatList);
            player.AddComponent<MovementInputHistory>();
            player.AddComponent<NetworkPlayerInput>();
            player.AddComponent<PlayerKillManager>();

            var health = player.AddComponent<PlayerHealthManager>();
            Engine.Set(health, "startingHealthStat", Stats["startingHealth"]);
            Engine.Set(health, "maxHealthStat", Stats["maxHealth"]);
            Engine.Set(health, "killHealthIncreaseStat", Stats["killHealthIncrease"]);
            Engine.Set(health, "killHealStat", Stats["killHeal"]);
            Engine.Set(health, "healthPerSecondStat", Stats["healthPerSecond"]);
            Engine.Set(health, "healRateStat", Stats["healRate"]);
            Engine.Set(health, "poisonDecreaseRateStat", Stats["poisonDecreaseRate"]);
            Engine.Set(health, "cameraReference", Reference("Camera"));
            var bars = new GameObject("HealthBars");
            bars.transform.SetParent(player.transform, false);
            // Each string is both the child's name and the PlayerHealthManager field it fills, so
            // it must match that field name.
            foreach (var bar in new[] { "healthBar", "healthLerp", "poisonBar" })
            {
                var barObject = new GameObject(bar);
                barObject.transform.SetParent(bars.transform, false);
                Engine.Set(health, bar, barObject.transform);
            }
            Engine.Set(health, "healthLerpSpeed", 5f);

            var damage = player.AddComponent<PlayerDamageIndicator>();
            Engine.Set(damage, "redFlashIndicator", Reference("RedFlash"));
            // The flash starts at 0.5 and falls linearly to 0 by time 0.3.
            Engine.Set(damage, "redFlashCurve", AnimationCurve.Linear(0f, 0.5f, 0.3f, 0f));

            var experience = player.AddComponent<PlayerExperienceManager>();
            Engine.Set(experience, "experienceBarReference", Reference("ExperienceBar"));
            Engine.Set(experience, "gunRankReference", Reference("GunRank"));

            Engine.Set(player.AddComponent<PlayerSelfRankingHandler>(), "leaderBoard", Reference("Leaderboard"));
            var colours = player.AddComponent<PlayerColours>();
            Engine.Set(colours, "colors", new[] { Color.red, new Color(0f, 1f, 0f, 1f), new Color(0f, 0f, 1f, 1f), new Color(1f, 0.92f, 0.016f, 1f) });
            Engine.Set(colours, "chatButtonBorder", Reference("ChatButtonBorder"));
            Engine.Set(colours, "expandedChatButtonBorder", Reference("ExpandedChatButtonBorder"));

            var guns = player.AddComponent<GunManager>();
            ((ReorderableList_GameObject)Engine.Get(guns, "weapons")).List.AddRange(Weapons);
            Engine.Set(guns, "playersBody", body.transform);
            Engine.Set(guns, "childSlot", slot);
            Engine.Set(guns, "input", player.GetComponent<NetworkPlayerInput>());
            Engine.Set(guns, "overheatMultiplierStat", Stats["overheatMultiplier"]);
            Engine.Set(guns, "cooldownRateStat", Stats["cooldownRate"]);
            Engine.Set(guns, "heatupRateStat", Stats["heatupRate"]);
            Engine.Set(guns, "recoilStat", Stats["recoil"]);
            Engine.Set(guns, "attackSpeedStat", Stats["attackSpeed"]);
            Engine.Set(guns, "reloadBarReference", Reference("ReloadBar"));
            Engine.Set(guns, "fireButtonReference", Reference("FireButton"));
            Engine.Set(guns, "cameraReference", Reference("Camera"));
            Engine.Set(guns, "singleGunName", Reference("SingleGunName"));
            Engine.Set(guns, "doubleGunName", Reference("DoubleGunName"));
            Engine.Set(guns, "levelUpMessage", "New weapon:");
            // The level-up ParticleSystem is added to the player root itself, not to a child.
            Engine.Set(guns, "levelUpParticle", player.AddComponent<ParticleSystem>());
            // Set here rather than where the experience manager is added, because the GunManager
            // exists only from this point.
            Engine.Set(experience, "gunManager", guns);
            // The cast holds because Ui.Panel creates every UI object with a RectTransform.
            Engine.Set(player.AddComponent<MessageQueue>(), "messageObject", (RectTransform)Ui.Label(nameCanvas.transform, "Message", "").transform);

            var setup = player.AddComponent<PlayerNetworkSetup>();
            Engine.Set(setup, "m_NameText", nameText);
            Engine.Set(setup, "nameCanvas", nameCanvas);
            Engine.Set(setup, "mouseIndicator", mouseIndicator);
            Engine.Set(setup, "damageIndicator", damage);
            // The feature builders run last so they can find the components added above. For
            // example, Ranking.Player reads the GunManager.
            Operations.Player(this, player);
            Movement.Player(this, player);
            Firing.Player(this, player);
            WeaponTypes.Player(this, player);
            Death.Player(this, player);
            Experience.Player(this, player);
            Ranking.Player(this, player);
            Tutorial.Player(this, player);
            Store.Player(this, player);
            return player;
        }
    }
}

/*
 * Keeps a networked player's health and maximum health on the server, mirrors both to clients, and
 * draws a health bar plus a trailing bar that eases toward it. Hits and poison ticks go through
 * TakeDamage. It records who last touched the player, sends flash and screen-shake RPCs, may drop
 * experience, and calls Die once health reaches zero or below. Die acts once per object: it
 * rewards the killer, sends death messages to the killer's and victim's connections, fires
 * analytics and camera RPCs, raises OnDeath and hands the object to the game manager. Non-AI
 * players regenerate on a repeating timer, and poison ticks once a second until its duration runs
 * out.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Effects;
using Assets.Scripts.PlayerRelated.Points;
using Assets.Scripts.Vallelio;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Stats;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.UITools;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerHealthManager : NetworkBehaviour
    {
        public event Action OnDeath;

        /// <summary>
        /// A death asks for an ad when the interstitial death counter is a multiple of this. With
        /// 3, the 3rd, 6th and 9th deaths set showAd. It is used as a modulus divisor, so it must
        /// not be zero.
        /// </summary>
        [SerializeField]
        private int numDeathsBeforeAd = 3;

        /// <summary>
        /// Awake overwrites this with GetComponent&lt;StatLoader&gt;(), so whatever is assigned in
        /// the inspector is replaced.
        /// </summary>
        [SerializeField]
        [Header("Stats")]
        private StatLoader statLoader;

        /// <summary>
        /// AI players skip the repeating health refill started in Start.
        /// </summary>
        [SerializeField]
        private bool isAi;

        [SerializeField]
        private Stat startingHealthStat;

        [SerializeField]
        private Stat maxHealthStat;

        [SerializeField]
        private Stat killHealthIncreaseStat;

        [SerializeField]
        private Stat killHealStat;

        [SerializeField]
        private Stat healthPerSecondStat;

        [SerializeField]
        private Stat healRateStat;

        /// <summary>
        /// Subtracted from the remaining poison seconds on each one-second tick. A 10-second poison
        /// at rate 2 goes 8, 6, 4, 2, 0, so it deals five ticks of damage.
        /// </summary>
        [SerializeField]
        private Stat poisonDecreaseRateStat;

        /// <summary>
        /// Write this through NetworkcurrentHealth so the change is flagged dirty and sent to
        /// clients; on clients the hook redraws the bar.
        /// </summary>
        [SerializeField]
        [SyncVar(hook = "OnChangeHealth")]
        private float currentHealth;

        /// <summary>
        /// Same as currentHealth, but with dirty bit 2. It is the divisor for every bar ratio, so
        /// it is set before health in OnStartServer.
        /// </summary>
        [SyncVar(hook = "OnMaxHealthChange")]
        [SerializeField]
        private float currentMaxHealth;

        /// <summary>
        /// Set from OnStartServer until DisableInvincibility runs
        /// collisionDetection.SpawnInvulnerableTime seconds later. While true, TakeDamage ignores
        /// every hit.
        /// </summary>
        [SerializeField]
        [Header("Invincibility")]
        private bool invincible;

        [Header("Bar Related")]
        [SerializeField]
        private Transform healthBar;

        [SerializeField]
        private Transform healthLerp;

        /// <summary>
        /// Rate for the Lerp in Update. Each frame closes healthLerpSpeed * deltaTime of the gap
        /// between the trailing bar and the real bar.
        /// </summary>
        [SerializeField]
        private float healthLerpSpeed;

        /// <summary>
        /// How long after a hit a forced death is still credited to the last hitter (see
        /// ForceDeath).
        /// </summary>
        [SerializeField]
        private float touchTimeoutInterval;

        [SerializeField]
        private float damageScreenShake;

        /// <summary>
        /// Absolute Time.time until which lastPlayerHitUs gets credit. TouchPlayer refreshes it.
        /// </summary>
        private float touchTimeoutTime;

        private GameObject lastPlayerHitUs;
        private string lastPlayerHitUsName;

        private PlayerExperienceEmitter experienceEmitter;
        private PlayerExperienceManager experienceManager;
        private PlayerDamageIndicator damageIndicator;

        private Camera cameraRef;

        [SerializeField]
        private PlayerCollisionDetection collisionDetection;

        [SerializeField]
        private SceneElementReference cameraReference;

        private bool hitWall;

        [SerializeField]
        [Header("Poison")]
        private Transform poisonBar;

        /// <summary>
        /// Seconds of poison left. ApplyPoisonDamage counts it down, and EndPoison zeroes it.
        /// </summary>
        private float poisonDuration;

        /// <summary>
        /// Duration at the moment poison was applied. It is kept only as the denominator for the
        /// poison bar ratio.
        /// </summary>
        private float totalPoisonDuration;

        private int posionDamage;

        private string poisonSourceName;

        private GameObject poisonSourcePlayer;

        private bool wasUnder10Percent;

        private GunManager gunManager;

        private PlayerKillManager killManager;

        /// <summary>
        /// Stored as whole seconds because of the cast to long. A spawn at 12.7 stores 12, so a
        /// death at 40.2 reports a lifetime of 28.2.
        /// </summary>
        private long spawnTime;

        [SerializeField]
        [Header("Reward")]
        private KillRewardAnimation healthIncreaseScript;

        /// <summary>
        /// RPC ids are assigned in the static constructor and written into each outgoing RPC, so
        /// the receiving side can find the matching Invoke method.
        /// </summary>
        private static int kRpcRpcFlashDamage;
        private static int kRpcRpcScreenShake;
        private static int kRpcRpcSetPoisonBar;
        private static int kRpcRpcDeathAnalytics;
        private static int kRpcRpcCameraZoomReset;

        /// <summary>
        /// Only Die sets this, and only to true. That makes every later Die call on the same object
        /// return at once.
        /// </summary>
        public bool Dead { get; private set; }

        private void Awake()
        {
            // Sibling components are cached once; Die, TakeDamage and the RPCs rely on them being
            // on the same GameObject.
            killManager = GetComponent<PlayerKillManager>();
            gunManager = GetComponent<GunManager>();
            experienceEmitter = GetComponent<PlayerExperienceEmitter>();
            experienceManager = GetComponent<PlayerExperienceManager>();
            damageIndicator = GetComponent<PlayerDamageIndicator>();
            statLoader = GetComponent<StatLoader>();
            // Uses game time since startup, not wall-clock time, so lifetime analytics are
            // measured in Time.time seconds.
            spawnTime = (long) Time.time;
            // The camera is looked up only where a client is running, so on a server without a
            // client cameraRef stays null. Only the local-player RPC path uses it.
            if (NetworkClient.active) cameraRef = SceneElements.SceneElements.Get(cameraReference).GetComponent<Camera>();
            // This subscription lets a dropped connection raise OnDeath for its player. OnDestroy
            // removes it so the manager does not call into a destroyed object.
            HotNetworkManager.Instance.OnServerDisconnectEvent += DestroyOnDisconnect;
        }

        public override void OnStartServer()
        {
            // Max is set before current health because the host-side health hook divides by
            // currentMaxHealth when it draws the bar.
            NetworkcurrentMaxHealth = statLoader.GetValue(maxHealthStat);
            NetworkcurrentHealth = statLoader.GetValue(startingHealthStat);
            invincible = true;
            // Invincibility is timed by a name-based Invoke, which calls DisableInvincibility
            // after the spawn protection time.
            Invoke("DisableInvincibility", collisionDetection.SpawnInvulnerableTime);
        }

        private void Start()
        {
            // The first refill runs immediately and then repeats every healRateStat seconds. It
            // also runs on clients, but RefillHealth and Heal do nothing there because the server
            // is not active.
            if (!isAi) InvokeRepeating("RefillHealth", 0f, statLoader.GetValue(healRateStat));
        }

        /// <summary>
        /// When a connection drops, this checks whether that connection's first player controller
        /// is this object. It raises only the OnDeath event, with no killer: there is no kill
        /// credit, no experience drop and no death message.
        /// </summary>
        public void DestroyOnDisconnect(NetworkConnection conn)
        {
            if (conn == null || (this == null && gameObject == null)) return;
            if (conn.playerControllers == null || conn.playerControllers.Count == 0) return;
            if (conn.playerControllers[0].gameObject == gameObject) OnPlayerDeath(null, string.Empty);
        }

        private void OnDestroy()
        {
            HotNetworkManager.Instance.OnServerDisconnectEvent -= DestroyOnDisconnect;
            // Only the owning client hides the game HUD, and only if a PlayerDeath instance still
            // exists.
            if (isLocalPlayer && PlayerDeath.Instance != null) PlayerDeath.Instance.HideGameHud();
        }

        public float GetCurrentHealth()
        {
            return currentHealth;
        }

        public void DisableInvincibility()
        {
            invincible = false;
        }

        /// <summary>
        /// Sent to every client, but only the owning client flashes its damage indicator.
        /// </summary>
        [ClientRpc]
        private void RpcFlashDamage()
        {
            if (isLocalPlayer) damageIndicator.Flash();
        }

        [ClientRpc]
        private void RpcScreenShake(float amount)
        {
            // Shake scales with the damage dealt: 10 damage with damageScreenShake 0.05 gives a
            // shake of 0.5.
            if (isLocalPlayer) CameraFollow.ShakeScreen(damageScreenShake * amount);
        }

        [ClientRpc]
        private void RpcSetPoisonBar(float dur, float totalDur)
        {
            // The bar width is remaining/total, so 6 of 10 seconds gives 0.6. A zero in either
            // value gives an empty bar and avoids dividing by zero; EndPoison relies on this by
            // sending (0, 0).
            if (dur != 0 && totalDur != 0)
                poisonBar.localScale = new Vector3(dur / totalDur, poisonBar.localScale.y,
                    poisonBar.localScale.z);
            else
                poisonBar.localScale = new Vector3(0, poisonBar.localScale.y,
                    poisonBar.localScale.z);
        }

        /// <summary>
        /// A new poison replaces any running one rather than stacking. Source, damage and both
        /// durations are overwritten, and ticking restarts with the first tick one second later.
        /// </summary>
        [ServerCallback]
        public void ApplyPoison(GameObject sourcePlayer, string sourceName, int seconds, int appliedDamage)
        {
            if (!NetworkServer.active) return;
            poisonSourcePlayer = sourcePlayer;
            poisonSourceName = sourceName;
            posionDamage = appliedDamage;
            poisonDuration = seconds;
            totalPoisonDuration = seconds;
            CallRpcSetPoisonBar(poisonDuration, totalPoisonDuration);
            // The old repeating timer must be cancelled first, or two timers would tick the same
            // poison at double rate.
            CancelInvoke("ApplyPoisonDamage");
            InvokeRepeating("ApplyPoisonDamage", 1f, 1f);
        }

        [ServerCallback]
        public void ApplyPoisonDamage()
        {
            if (!NetworkServer.active) return;
            poisonDuration -= statLoader.GetValue(poisonDecreaseRateStat);
            // Poison ticks pass shouldEmitt as false, so they never drop experience. They still
            // count as touches, so the poisoner gets credit for a kill.
            TakeDamage(poisonSourcePlayer, poisonSourceName, posionDamage, false);
            // Damage is applied before the end check, so the tick that brings the duration to zero
            // still hurts.
            if (poisonDuration <= 0) EndPoison();
            else CallRpcSetPoisonBar(poisonDuration, totalPoisonDuration);
        }

        private void EndPoison()
        {
            CancelInvoke("ApplyPoisonDamage");
            poisonDuration = 0;
            CallRpcSetPoisonBar(0, 0);
        }

        [ServerCallback]
        public void TakeDamage(GameObject sourcePlayer, string sourceName, float amount, bool shouldEmitt)
        {
            if (!NetworkServer.active) return;
            // A shield from collision detection blocks damage the same way spawn invincibility
            // does, and the hit is not recorded as a touch.
            if (invincible || collisionDetection.HasShield) return;
            // Health is not clamped here, so it can go negative. The bar hooks clamp the ratio to
            // 0..1 when drawing.
            NetworkcurrentHealth = currentHealth - amount;
            TouchPlayer(sourcePlayer, sourceName);
            CallRpcFlashDamage();
            CallRpcScreenShake(amount);
            // The drop is a percentage of current experience. With 200 experience and
            // PercentLostOnHit 10, 200 * 10 / 100 = 20 is emitted.
            if (shouldEmitt && experienceManager.IsLoseOnDamage())
                experienceEmitter.EmittExperience(experienceManager.GetCurrentExperience() * experienceManager.PercentLostOnHit / 100, false);
            // Die is reached on the hit that takes health to zero or below. Later hits also call
            // it, but the Dead guard stops them.
            if (currentHealth <= 0) Die(sourcePlayer, sourceName);
        }

        /// <summary>
        /// Records who last hit this player and opens a touchTimeoutInterval window, so a later
        /// ForceDeath (for example from a wall) credits that player.
        /// </summary>
        public void TouchPlayer(GameObject source, string name)
        {
            touchTimeoutTime = Time.time + touchTimeoutInterval;
            lastPlayerHitUs = source;
            lastPlayerHitUsName = name;
            RpcTouchPlayer(source, name);
        }

        private void RpcTouchPlayer(GameObject source, string name)
        {
            touchTimeoutTime = Time.time + touchTimeoutInterval;
            lastPlayerHitUs = source;
            lastPlayerHitUsName = name;
        }

        private void Die(GameObject sourcePlayer, string sourceName)
        {
            if (Dead) return;
            Dead = true;
            // Passing true marks this as a death drop, and it uses PercentLostOnDeath rather than
            // the per-hit percentage.
            experienceEmitter.EmittExperience(experienceManager.GetCurrentExperience() * experienceManager.PercentLostOnDeath / 100, true);
            var victimName = GetComponent<PlayerNetworkSetup>().PlayerName;
            if (sourcePlayer != null)
            {
                // The killer is rewarded in this order: kill count, heal by its own killHealStat,
                // max-health growth, then the reward animation. Healing first means the heal is
                // capped at the old max, and UpdateMaxHealth then keeps that percentage. At 50/100
                // with a heal of 30 and growth 0.1, the killer goes to 80/100 and then to 88/110.
                sourcePlayer.GetComponent<PlayerKillManager>().AddKill();
                var killer = sourcePlayer.GetComponent<PlayerHealthManager>();
                killer.Heal(killer.statLoader.GetValue(killer.killHealStat));
                killer.UpdateMaxHealth();
                killer.healthIncreaseScript.StartAnimation();
                // The killer's connection is null when the killer has no client; the kill banner
                // is then skipped.
                var killerConnection = sourcePlayer.GetComponent<NetworkIdentity>().connectionToClient;
                if (killerConnection != null)
                    killerConnection.Send(PlayerKiller.DeathMessageType, new StringMessage(victimName));
            }
            var deathCounter = GetComponent<PlayerDeathCounter>();
            deathCounter.Deaths++;
            deathCounter.IntersitialDeathCounter++;
            // Both counters go up before the check, so with numDeathsBeforeAd 3 the third death
            // here is the first to set showAd.
            var showAd = deathCounter.IntersitialDeathCounter % numDeathsBeforeAd == 0;
            //The tutorial's target has no client
            if (connectionToClient != null)
                connectionToClient.Send(PlayerDeath.PlayerDieMessageId, new PlayerDeathMessage(sourceName, experienceManager.GetCurrentExperience(), showAd,
                    GetComponent<PlayerPointsManager>().Points));
            // The weapon name, life kills and lifetime go to all clients, and each client logs its
            // own analytics event.
            CallRpcDeathAnalytics(gunManager.CurrentWeapon.WeaponName, killManager.Kills, Time.time - spawnTime);
            CallRpcCameraZoomReset();
            OnPlayerDeath(sourcePlayer, sourceName);
            // OnDeath listeners run before the game manager is told to kill the object.
            GameManager.Instance.KillPlayer(gameObject);
        }

        /// <summary>
        /// Example: a hit at t=10 with touchTimeoutInterval 3 sets the window to t=13. A forced
        /// death at t=12 credits that hitter; one at t=14 dies with no killer and reports
        /// sourceName.
        /// </summary>
        public void ForceDeath(string sourceName, bool hitWall = false)
        {
            this.hitWall = hitWall;
            if (Time.time < touchTimeoutTime) Die(lastPlayerHitUs, lastPlayerHitUsName);
            else Die(null, sourceName);
        }

        [ClientRpc]
        private void RpcDeathAnalytics(string weapon, int kills, float lifetime)
        {
            var event_name = "playerDeath";
            var event_data = new Dictionary<string, object>();
            event_data.Add("diedWithWeapon", weapon);
            event_data.Add("lifeKills", kills);
            event_data.Add("lifeTime", lifetime);
            Analytics.CustomEvent(event_name, event_data);
        }

        private void OnPlayerDeath(GameObject sourcePlayer, string killer)
        {
            if (OnDeath != null) OnDeath();
        }

        [ClientRpc]
        private void RpcCameraZoomReset()
        {
            if (isLocalPlayer)
            {
                damageIndicator.Reset();
                cameraRef.GetComponent<CameraZoomManager>().SetSize(1);
            }
        }

        [ServerCallback]
        private void RefillHealth()
        {
            // Heals by healthPerSecondStat once per healRateStat seconds, so the effective rate
            // per second is their ratio.
            Heal(statLoader.GetValue(healthPerSecondStat));
        }

        [ServerCallback]
        public void Heal(float amount)
        {
            if (!NetworkServer.active) return;
            // Health is capped at the current max, so a heal of 30 at 90/100 gives 100.
            NetworkcurrentHealth = Mathf.Min(currentHealth + amount, currentMaxHealth);
        }

        private void OnMaxHealthChange(float _maxHealth)
        {
            // This stores the value before the ratio is computed. The setter's hook guard stops it
            // re-entering this hook on a host.
            NetworkcurrentMaxHealth = _maxHealth;
            var percentage = currentHealth / currentMaxHealth;
            percentage = Mathf.Clamp(percentage, 0f, 1f);
            healthBar.localScale = new Vector3(percentage, healthBar.localScale.y,
                healthBar.localScale.z);
        }

        /// <summary>
        /// Redraws the bar from the new value. Health below zero clamps to an empty bar, and health
        /// above max clamps to a full one.
        /// </summary>
        private void OnChangeHealth(float newHealth)
        {
            NetworkcurrentHealth = newHealth;
            var percentage = newHealth / currentMaxHealth;
            percentage = Mathf.Clamp(percentage, 0f, 1f);
            healthBar.localScale = new Vector3(percentage, healthBar.localScale.y,
                healthBar.localScale.z);
        }

        private void Update()
        {
            // The trailing bar lags behind the real bar. At speed 5 and 60 fps, each frame covers
            // about 8% of the remaining gap, so recent damage stays visible briefly.
            healthLerp.localScale = Vector3.Lerp(healthLerp.localScale, healthBar.localScale,
                healthLerpSpeed * Time.deltaTime);
        }

        /// <summary>
        /// The max grows by a fraction of itself and is capped at maxHealthStat. Health keeps its
        /// percentage. At 140 max, growth 0.1 and cap 150: 154 is capped to 150, and health at 50%
        /// becomes 75.
        /// </summary>
        public void UpdateMaxHealth()
        {
            var percentage = currentHealth / currentMaxHealth;
            NetworkcurrentMaxHealth = currentMaxHealth + currentMaxHealth * statLoader.GetValue(killHealthIncreaseStat);
            if (currentMaxHealth > statLoader.GetValue(maxHealthStat))
                NetworkcurrentMaxHealth = statLoader.GetValue(maxHealthStat);
            NetworkcurrentHealth = currentMaxHealth * percentage;
            percentage = currentHealth / currentMaxHealth;
            percentage = Mathf.Clamp(percentage, 0f, 1f);
            // The null check lets this run on a killer object whose bar is not assigned.
            if (healthBar != null)
                healthBar.localScale = new Vector3(percentage, healthBar.localScale.y,
                    healthBar.localScale.z);
        }

        public override void OnStartClient()
        {
            // Sets both bars to the synced starting values. Without this, the trailing bar would
            // ease in from its default scale when the player appears.
            var percentage = currentHealth / currentMaxHealth;
            percentage = Mathf.Clamp(percentage, 0f, 1f);
            healthBar.localScale = new Vector3(percentage, healthBar.localScale.y,
                healthBar.localScale.z);
            // The trailing bar starts equal to the real bar, so no drain animation plays on spawn.
            healthLerp.localScale = healthBar.localScale;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Health uses dirty bit 1. On a host the hook runs directly, and syncVarHookGuard stops
        /// the hook's own write from calling it again; SetSyncVar then flags the bit for sending.
        /// </summary>
        public float NetworkcurrentHealth { get { return currentHealth; } [param: System.Runtime.InteropServices.In]set { uint dirtyBit = 1; if (NetworkServer.localClientActive && !syncVarHookGuard) { syncVarHookGuard = true; OnChangeHealth(value); syncVarHookGuard = false; } SetSyncVar<float>(value, ref currentHealth, dirtyBit); } }
        /// <summary>
        /// Same as the health property, using dirty bit 2 for the maximum.
        /// </summary>
        public float NetworkcurrentMaxHealth { get { return currentMaxHealth; } [param: System.Runtime.InteropServices.In]set { uint dirtyBit = 2; if (NetworkServer.localClientActive && !syncVarHookGuard) { syncVarHookGuard = true; OnMaxHealthChange(value); syncVarHookGuard = false; } SetSyncVar<float>(value, ref currentMaxHealth, dirtyBit); } }
        /// <summary>
        /// These client-side dispatchers read the arguments in the same order the matching Call
        /// method wrote them. Changing one side without the other breaks decoding.
        /// </summary>
        protected static void InvokeRpcRpcFlashDamage(NetworkBehaviour obj, NetworkReader reader){
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcFlashDamage called on server.");
                return;
            }
            ((PlayerHealthManager)obj).RpcFlashDamage();
        }

        protected static void InvokeRpcRpcScreenShake(NetworkBehaviour obj, NetworkReader reader){
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcScreenShake called on server.");
                return;
            }
            ((PlayerHealthManager)obj).RpcScreenShake(reader.ReadSingle());
        }

        protected static void InvokeRpcRpcSetPoisonBar(NetworkBehaviour obj, NetworkReader reader){
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetPoisonBar called on server.");
                return;
            }
            ((PlayerHealthManager)obj).RpcSetPoisonBar(reader.ReadSingle(), reader.ReadSingle());
        }

        protected static void InvokeRpcRpcDeathAnalytics(NetworkBehaviour obj, NetworkReader reader){
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcDeathAnalytics called on server.");
                return;
            }
            ((PlayerHealthManager)obj).RpcDeathAnalytics(reader.ReadString(), (int)reader.ReadPackedUInt32(), reader.ReadSingle());
        }

        protected static void InvokeRpcRpcCameraZoomReset(NetworkBehaviour obj, NetworkReader reader){
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcCameraZoomReset called on server.");
                return;
            }
            ((PlayerHealthManager)obj).RpcCameraZoomReset();
        }

        /// <summary>
        /// These server-only senders write a length placeholder and message type, then the RPC id
        /// and this object's netId, then any arguments, and send on channel 0.
        /// </summary>
        public void CallRpcFlashDamage()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcFlashDamage called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcFlashDamage);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcFlashDamage");
        }

        public void CallRpcScreenShake(float amount)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcScreenShake called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcScreenShake);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(amount);
            SendRPCInternal(writer, 0, "RpcScreenShake");
        }

        public void CallRpcSetPoisonBar(float dur, float totalDur)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetPoisonBar called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSetPoisonBar);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(dur);
            writer.Write(totalDur);
            SendRPCInternal(writer, 0, "RpcSetPoisonBar");
        }

        public void CallRpcDeathAnalytics(string weapon, int kills, float lifetime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcDeathAnalytics called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcDeathAnalytics);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(weapon);
            writer.WritePackedUInt32((uint)kills);
            writer.Write(lifetime);
            SendRPCInternal(writer, 0, "RpcDeathAnalytics");
        }

        public void CallRpcCameraZoomReset()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcCameraZoomReset called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcCameraZoomReset);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcCameraZoomReset");
        }

        /// <summary>
        /// Each RPC id is registered with its dispatcher so incoming RPC messages for this type
        /// reach the right method.
        /// </summary>
        static PlayerHealthManager()
        {
            kRpcRpcFlashDamage = 582232665;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHealthManager), kRpcRpcFlashDamage, InvokeRpcRpcFlashDamage);
            kRpcRpcScreenShake = -299337516;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHealthManager), kRpcRpcScreenShake, InvokeRpcRpcScreenShake);
            kRpcRpcSetPoisonBar = -51024369;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHealthManager), kRpcRpcSetPoisonBar, InvokeRpcRpcSetPoisonBar);
            kRpcRpcDeathAnalytics = -230519208;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHealthManager), kRpcRpcDeathAnalytics, InvokeRpcRpcDeathAnalytics);
            kRpcRpcCameraZoomReset = 719652209;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHealthManager), kRpcRpcCameraZoomReset, InvokeRpcRpcCameraZoomReset);
            NetworkCRC.RegisterBehaviour("PlayerHealthManager", 0);
        }
        
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // On a full write, both values go out without a mask, matching OnDeserialize's
            // initialState branch.
            if (forceAll)
            {
                writer.Write(currentHealth);
                writer.Write(currentMaxHealth);
                return true;
            }
            bool wroteDirtyBits = false;
            // The mask is written once, before the first dirty value. Values follow in bit order:
            // health, then max.
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(currentHealth);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(currentMaxHealth);
            }
            // A mask is written even when nothing is dirty, so the reader always finds one. The
            // return value reports whether anything changed.
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteDirtyBits;
        }
        
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // The initial state sets the fields without running hooks; OnStartClient draws the
            // bars afterwards.
            if (initialState)
            {
                currentHealth = reader.ReadSingle();
                currentMaxHealth = reader.ReadSingle();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                // Incremental updates go through the hooks so the bar redraws. Health is applied
                // before max, so during this call the health ratio uses the old max until the max
                // hook redraws.
                OnChangeHealth(reader.ReadSingle());
            }
            if ((dirtyBits & 2) != 0)
            {
                OnMaxHealthChange(reader.ReadSingle());
            }
        }
    }
}

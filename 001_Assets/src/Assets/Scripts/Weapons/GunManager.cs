/*
 * Runs a player's current weapon on both sides of a networked match. The server reads movement
 * input, fires the weapon on a timer, tracks heat and recoil, and pushes heat state to clients
 * with ClientRpc calls. The local client mirrors heat each frame to draw a coloured reload bar,
 * plays effects and shows weapon names and messages. Weapon changes, either by rank or by random
 * pick, destroy the old weapon, sync the new index, then respawn the prefab on server and clients.
 * Analytics events for time and kills per weapon are sent only from a non-server local player.
 */
using UnityEngine;
using Assets.Scripts.Utilities;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Stats;
using Assets.Scripts.UITools;
using System;
using UnityEngine.Networking;
using System.Collections.Generic;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Effects;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.Tutorial;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace Assets.Scripts.Weapons
{
    public class GunManager : NetworkBehaviour
    {
        /// <summary>
        /// Index into weapons.List of the weapon in hand; it is also pushed by RpcSyncGunIndex so
        /// clients have it before RpcSpawnGunIn runs.
        /// </summary>
        [SyncVar]
        private int currentWeaponIndex;

        /// <summary>
        /// Rank-based progress index that GetPercent turns into a 0..1 fraction; it is set only by
        /// IncrementGun.
        /// </summary>
        [SyncVar]
        private int percentageIndex;

        /// <summary>
        /// The max value the heat bar can reach.
        /// </summary>
        private const float MAX_HEAT = 10f;

        /// <summary>
        /// The length of the pause after firing before heat is drained
        /// </summary>
        private const float DRAIN_DELAY = 0.35f;

        [SerializeField]
        private string levelUpMessage = "LEVEL UP!";

        public event Action<Weapon> OnWeaponChange;

        [SerializeField]
        private ReorderableList_GameObject weapons;
        public Weapon CurrentWeapon { get; private set; }
        [SerializeField]
        private UnityEngine.Transform playersBody;
        [SerializeField]
        private GameObject childSlot;
        [SerializeField]
        private NetworkPlayerInput input;
        [SerializeField]
        private PlayerMovement playerMovement;
        /// <summary>
        /// Supplies the multipliers for the Stat fields below; each is read fresh at the moment it
        /// is used.
        /// </summary>
        private StatLoader statLoader;
        [SerializeField]
        private Stat overheatMultiplierStat;
        [SerializeField]
        private Stat cooldownRateStat;
        [SerializeField]
        private Stat heatupRateStat;
        [SerializeField]
        private Stat recoilStat;
        [SerializeField]
        private Stat attackSpeedStat;
        [SerializeField]
        private SceneElementReference reloadBarReference, fireButtonReference, cameraReference, singleGunName, doubleGunName;
        [SerializeField]
        private UnityEvent onFire;

        private WeaponEffects effects;
        private Camera cameraRef;

        /// <summary>
        /// Whether the fire button is down. Server and client each keep their own copy, and the
        /// RPCs below overwrite the client's.
        /// </summary>
        [SerializeField]
        private bool firing;

        [SerializeField]
        private int firesSincePress;

        [SerializeField]
        private float nextFireTime;

        [SerializeField]
        private float lastFireTime;

        [SerializeField]
        private bool overheatedWhenStartedFiring;

        /// <summary>
        /// Seconds left before heat starts draining; each shot resets it to DRAIN_DELAY.
        /// </summary>
        [SerializeField]
        private float curDrainDelay;

        /// <summary>
        /// The colour of the overheat bar when not overheated
        /// </summary>
        [SerializeField]
        private Color overheatBarDefault;

        /// <summary>
        /// The colour of the overheat bar when it has overheated
        /// </summary>
        [SerializeField]
        private Color overheatBarOverheated;

        /// <summary>
        /// The current heat of the gun
        /// </summary>
        [SerializeField]
        private float currentHeat;

        /// <summary>
        /// True if gun has overheated or false otherwise.
        /// </summary>
        [SerializeField]
        private bool overheated;

        [SerializeField]
        private bool startedChargeParticle;

        private Transform reloadBar;

        private Image reloadBarImg;

        /// <summary>
        /// Last movement input from NetworkPlayerInput; it is only subscribed on the server, so
        /// clients keep the default zero.
        /// </summary>
        private Vector2 inputRecieved;

        private GameObject singleName, doubleName;

        [SerializeField]
        private GameObject gattlingAchievementPrefab;

        [SerializeField]
        private GameObject homingLauncherAchievementPrefab;

        [SerializeField]
        private Color levelUpMessageColor;

        /// <summary>
        /// Whole seconds of Time.time when the current weapon was taken, used for the
        /// time-with-weapon analytics event.
        /// </summary>
        private long timeStartedWeapon;

        private PlayerKillManager killManager;
        private MessageQueue queue;
        /// <summary>
        /// Kill count at the last analytics log, so each event reports only the kills since then.
        /// </summary>
        private int lastKills;
        private PlayerHealthManager healthManager;

        [SerializeField]
        private ParticleSystem levelUpParticle;

        /// <summary>
        /// Indexes 0..Count-1, shuffled in place by GenerateRandomGunIndex, whose first entry picks
        /// the next random weapon.
        /// </summary>
        private int[] gunIndexArray;

        public int GetWeaponCount()
        {
            return weapons.List.Count;
        }

        public ReorderableList_GameObject Weapons
        {
            get
            {
                return weapons;
            }
        }

        string GetWeaponName()
        {
            return CurrentWeapon.WeaponName;
        }

        /// <summary>
        /// Maps percentageIndex onto 0..1 across the list; with 5 weapons and index 2 it gives 2/4
        /// = 0.5, and values outside the range are clamped.
        /// </summary>
        public float GetPercent()
        {
            float percent = (float) percentageIndex / (float) ( weapons.List.Count - 1);
            percent = Mathf.Clamp(percent, 0, 1);
            return percent;
        }

        /// <summary>
        /// The server only needs input for move direction, while the client sets up the message
        /// queue and the weapon timer; on the server queue stays unassigned.
        /// </summary>
        void Awake()
        {
            killManager = GetComponent<PlayerKillManager>();
            statLoader = GetComponent<StatLoader>();
            healthManager = GetComponent<PlayerHealthManager>();

            if (NetworkServer.active)
            {
                if (input != null)
                {
                    input.OnInputReceived += ReceiveInput;
                }
            }
            else
            {
                timeStartedWeapon = (long) Time.time;
                queue = GetComponent<MessageQueue>();
            }
        }

        void ReceiveInput(Vector2 receievedInput, uint id)
        {
            inputRecieved = receievedInput;
        }

        /// <summary>
        /// Only the local player owns UI: the reload bar, the name labels and, on mobile, the
        /// on-screen fire button hold and release events.
        /// </summary>
        void Start()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            reloadBar = SceneElements.SceneElements.Get(reloadBarReference).transform;
            singleName = SceneElements.SceneElements.Get(singleGunName).gameObject;
            doubleName = SceneElements.SceneElements.Get(doubleGunName).gameObject;

            if (Application.isMobilePlatform)
            {
                var buttonHoldHandler = SceneElements.SceneElements.Get(fireButtonReference).GetComponent<ButtonHoldHandler>();
                buttonHoldHandler.OnDown += FireButtonHeld;
                buttonHoldHandler.OnUp += FireButtonLetGo;
            }

            // Must run before the next line because it looks up reloadBarImg on first use.
            DisplayReloadBar();

            reloadBarImg.fillAmount = 1;

            string name = GetWeaponName();
            DisplayName(name);

            var playerController = transform.root.GetComponent<TutorialPlayerController>();

            // The weapon message is shown only when a tutorial controller exists on the root and
            // its tutorial has not started.
            if (playerController != null && !transform.root.GetComponent<TutorialPlayerController>().TutorialStarted)
            {
                ShowWeaponMessage();
            }
        }

        /// <summary>
        /// A host takes the server branch and returns, so the client-side bar update below runs
        /// only on non-server local players.
        /// </summary>
        void Update()
        {
            if (isServer)
            {
                ServerFireTick();
                return;
            }
            if (isLocalPlayer)
            {
                // A charge weapon starts its effects once per press, as soon as charging begins;
                // RpcFireEnd clears startedChargeParticle.
                if (CurrentWeapon.IsCharge && firing && !startedChargeParticle)
                {
                    startedChargeParticle = true;
                    if (effects != null)
                    {
                        effects.Fire();
                    }
                }
                DisplayReloadBar();
                return;
            }
        }

        /// <summary>
        /// The press is ignored while overheated; otherwise the client's current body rotation goes
        /// with the command so the server aims the same way.
        /// </summary>
        public void FireButtonHeld()
        {
            if (overheated)
            {
                return;
            }

            firing = true;
            CmdStartFire(playersBody.eulerAngles.z);
        }

        [Command]
        void CmdStartFire(float rotation)
        {
            playersBody.eulerAngles = new Vector3(0, 0, rotation);
            firing = true;
        }

        /// <summary>
        /// Fires the weapon while firing and not overheated (charge weapons every frame), then drains the heat.
        /// </summary>
        void ServerFireTick()
        {
            // Charge weapons fire every tick while held; others wait for nextFireTime. In both
            // cases firing stops while overheated.
            if (firing && !overheated && (CurrentWeapon.IsCharge || Time.time >= nextFireTime))
            {
                CurrentWeapon.Fire(GetPlayerMoveDirection());
                IncrementCurrentHeat();
                lastFireTime = Time.time;
                // The attack speed stat scales the interval, so a FireInterval of 0.5 with a
                // multiplier of 0.8 gives a shot every 0.4 seconds.
                nextFireTime = Time.time + CurrentWeapon.FireInterval * statLoader.GetValue(attackSpeedStat);
                // Recoil pushes the player opposite to the body's up direction, scaled by the
                // weapon's Recoil and the recoil stat.
                playerMovement.AddBump(-playersBody.up * CurrentWeapon.Recoil * statLoader.GetValue(recoilStat), false);
                RpcFired(currentHeat, overheated, curDrainDelay);
            }
            // Runs every server tick, fired or not, so heat cools while idle.
            DecrementCurrentHeat();
        }

        [ClientRpc]
        void RpcFired(float currentHeat, bool overheated, float curDrainDelay)
        {
            onFire.Invoke();
            firing = true;
            this.currentHeat = currentHeat;
            this.overheated = overheated;
            this.curDrainDelay = curDrainDelay;
            nextFireTime = Time.time + CurrentWeapon.FireInterval * statLoader.GetValue(attackSpeedStat);
            if (effects != null)
            {
                effects.Fire();
            }
        }

        /// <summary>
        /// Called when the fire button is released.
        /// </summary>
        public void FireButtonLetGo()
        {
            if (isLocalPlayer)
            {
                CmdEndFire();
                firing = false;
            }
        }

        [Command]
        void CmdEndFire()
        {
            firing = false;
            CurrentWeapon.FireEnd(GetPlayerMoveDirection());
            RpcFireEnd(currentHeat, overheated, curDrainDelay);
        }

        [ClientRpc]
        public void RpcFireButtonLetGo()
        {
            FireButtonLetGo();
        }

        [ClientRpc]
        void RpcFireEnd(float currentHeat, bool overheated, float curDrainDelay)
        {
            firing = false;
            this.currentHeat = currentHeat;
            this.overheated = overheated;
            this.curDrainDelay = curDrainDelay;
            startedChargeParticle = false;
            if(effects != null)
            {
                effects.Release();
            }
        }

        /// <summary>
        /// Update bar graphics
        /// </summary>
        public void DisplayReloadBar()
        {
            if (CurrentWeapon.IsCharge && firing)
            {
                IncrementCurrentHeat();
            }
            DecrementCurrentHeat();
            if (!reloadBarImg)
            {
                reloadBarImg = reloadBar.GetComponent<Image>();
            }
            if (overheated)
            {
                reloadBarImg.color = overheatBarOverheated;
            }
            else
            {
                // The colour is taken from the previous fill before fill is updated below, shading
                // from the default colour at empty to the overheated colour at full.
                reloadBarImg.color = Color.Lerp(overheatBarDefault, overheatBarOverheated, reloadBarImg.fillAmount);
            }
            reloadBarImg.fillAmount = currentHeat / MAX_HEAT;
        }

        /// <summary>
        /// Adds heat to the gun.
        /// </summary>
        private void IncrementCurrentHeat()
        {
            curDrainDelay = DRAIN_DELAY;
            // With HeatUpRate 0.1 and a stat of 1 a shot adds 1, so a non-charge weapon overheats
            // after 10 shots.
            float heatToTake = MAX_HEAT * CurrentWeapon.HeatUpRate * statLoader.GetValue(heatupRateStat);
            if (CurrentWeapon.IsCharge)
            {
                // Charge weapons call this every frame, so the amount becomes a per-second rate.
                heatToTake *= Time.deltaTime;
            }
            currentHeat += heatToTake;

            if (currentHeat >= MAX_HEAT)
            {
                if (NetworkServer.active)
                {
                    // On overheat the server forces a release for non-charge weapons, and for
                    // charge weapons only when ForceChargeCoolDown is set.
                    if (!CurrentWeapon.IsCharge || CurrentWeapon.ForceChargeCoolDown)
                    {
                        RpcFireButtonLetGo();
                    }
                }
                // Heat is capped at MAX_HEAT, and overheat then lasts until DecrementCurrentHeat
                // brings heat below zero.
                currentHeat = MAX_HEAT;
                overheated = true;
            }
            else if (currentHeat <= 0)
            {
                overheated = false;
                overheatedWhenStartedFiring = false;
            }
        }

        /// <summary>
        /// Takes off heat from the gun once the drain delay has passed.
        /// </summary>
        private void DecrementCurrentHeat()
        {
            if (curDrainDelay <= 0)
            {
                if (overheated)
                {
                    // Overheated drain divides by HeatDrainRate and by the overheat stat. With a
                    // rate of 0.5 and a stat of 1 that is 10 × 2 = 20 heat per second, against 10
                    // × 0.5 = 5 per second in the normal branch below.
                    currentHeat -= MAX_HEAT * (1f / CurrentWeapon.HeatDrainRate) * Time.deltaTime * (1f / statLoader.GetValue(overheatMultiplierStat));
                }
                else
                {
                    currentHeat -= MAX_HEAT * (CurrentWeapon.HeatDrainRate) * Time.deltaTime;
                }
            }
            else
            {
                curDrainDelay -= Time.deltaTime;
            }
            if (curDrainDelay < 0)
            {
                curDrainDelay = 0;
            }
            // Dropping below zero clamps heat and ends overheat, which lets FireButtonHeld and
            // ServerFireTick fire again.
            if (currentHeat < 0)
            {
                currentHeat = 0;
                overheated = false;
            }
        }

        /// <summary>
        /// Scales the last movement input by current speed; weapons receive this in Fire and
        /// FireEnd.
        /// </summary>
        public Vector2 GetPlayerMoveDirection()
        {
            return inputRecieved * playerMovement.GetSpeed();
        }

        /// <summary>
        /// Clients build the weapon from the synced currentWeaponIndex when the player object
        /// appears, and start gunIndexArray in identity order.
        /// </summary>
        public override void OnStartClient()
        {
            cameraRef = SceneElements.SceneElements.Get(cameraReference).GetComponent<Camera>();
            Spawn(weapons.List[currentWeaponIndex]);
            gunIndexArray = new int[weapons.List.Count];
            for(int i = 0; i < weapons.List.Count; i++) {
                gunIndexArray[i] = i;
            }
        }

        public override void OnStartServer()
        {
            Spawn(weapons.List[currentWeaponIndex]);
            gunIndexArray = new int[weapons.List.Count];
            for(int i = 0; i < weapons.List.Count; i++) {
                gunIndexArray[i] = i;
            }
        }

        [ClientRpc]
        public void RpcSpawnGunIn()
        {
            if (isLocalPlayer)
            {
                LevelUpIconAnimation.instance.StartAnimation();
            }
            if (!levelUpParticle.isPlaying) {
                levelUpParticle.Play(true);
            }
            Spawn(weapons.List[currentWeaponIndex]);
        }

        /// <summary>
        /// Builds a weapon for this player on whichever side calls it, after clearing heat so the
        /// new weapon starts cool.
        /// </summary>
        public void Spawn(GameObject prefab)
        {
            if (isLocalPlayer)
            {
                // Some prefabs unlock an achievement when the local player receives them.
                if (prefab == gattlingAchievementPrefab)
                {
                    ObvitecPlayServices.Instance.UnlockAchievement("ACHIEVEMENT_ID_GATTLING");
                }
                else if (prefab == homingLauncherAchievementPrefab)
                {
                    ObvitecPlayServices.Instance.UnlockAchievement("ACHIEVEMENT_ID_HOMING_LAUNCHER");
                }
            }
            //Change initial values in gun on gun switching
            ResetHeatVariables();
            //instantiate weapon on player
            var spawnedWeapon = Instantiate(prefab, childSlot.transform.position, playersBody.rotation);

            // Parenting keeps world position, then the scale is reset so the weapon is not
            // distorted by the slot's scale.
            spawnedWeapon.transform.SetParent(childSlot.transform, true);
            spawnedWeapon.transform.localScale = Vector3.one;
            CurrentWeapon = spawnedWeapon.GetComponent<Weapon>();
            CurrentWeapon.Player = gameObject;
            if (OnWeaponChange != null)
            {
                OnWeaponChange(CurrentWeapon);
            }

            effects = spawnedWeapon.GetComponent<WeaponEffects>();

            // A host counts as server here, so it calls only StartWeaponServer.
            if (NetworkServer.active)
            {
                CurrentWeapon.StartWeaponServer();
            }
            else if (NetworkClient.active)
            {
                CurrentWeapon.StartWeaponClient();
            }

            if (cameraRef != null && isLocalPlayer)
            {
                cameraRef.GetComponent<CameraZoomManager>().SetSize(CurrentWeapon.CameraMultiplier);
            }

            if (CurrentWeapon.Coloured != null)
            {
                GetComponent<PlayerColours>().RegisterImage(CurrentWeapon.Coloured);
            }

            // Each coloured part is registered with PlayerColours so it takes the player's colour.
            if (CurrentWeapon.ColouredParts != null && CurrentWeapon.ColouredParts.Length > 0)
            {
                for (int i = 0; i < CurrentWeapon.ColouredParts.Length; i++)
                {
                    GetComponent<PlayerColours>().RegisterImage(CurrentWeapon.ColouredParts[i]);
                }
            }

            string name = GetWeaponName();
            DisplayName(name);

            if (isLocalPlayer)
            {
                ShowWeaponMessage();
            }
        }

        void ShowWeaponMessage()
        {
            // Builds the message as the level-up text and weapon name, then a line break and the
            // description, which is empty when none is set.
            queue.AddMessage(levelUpMessage + " " + CurrentWeapon.WeaponName + "\n" + (string.IsNullOrEmpty(CurrentWeapon.Description) ? string.Empty : CurrentWeapon.Description), levelUpMessageColor, MessageQueue.MessageTypes.weapon);
        }

        /// <summary>
        /// A one-word name fills the single label; longer names fill the two-label layout, and any
        /// words after the second are not shown.
        /// </summary>
        void DisplayName(string name)
        {
            if (isLocalPlayer && singleName != null)
            {
                var splitName = name.Split(' ');

                var txt = singleName.GetComponentInChildren<Text>();
                txt.text = string.Empty;
                var txts = doubleName.GetComponentsInChildren<Text>();
                txts[0].text = string.Empty;
                txts[1].text = string.Empty;

                if (splitName.Length == 1)
                {
                    txt.text = splitName[0];
                }
                else
                {
                    txts[0].text = splitName[0];
                    txts[1].text = splitName[1];
                }
            }
        }

        /// <summary>
        /// Reports kills since the last call and then moves the baseline, so the same kills are
        /// never counted twice.
        /// </summary>
        public void LogKillsWithWeapon()
        {
            if(NetworkServer.active || !isLocalPlayer)
            {
                return;
            }
            Analytics.CustomEvent("killsWithWeapon", new Dictionary<string, System.Object>()
            {
                {"weapon", CurrentWeapon.WeaponName },
                {"kills", killManager.Kills - lastKills }
            });
            lastKills = killManager.Kills;
        }

        /// <summary>
        /// Order matters: analytics reads the old weapon before it is destroyed, and the new index
        /// is sent to clients before they are told to spawn.
        /// </summary>
        public void GenerateRandomGunIndex()
        {
            AnalyzeTimeSpentWithWeapon();
            DestroyGun();
            Shuffle(gunIndexArray);
            currentWeaponIndex = gunIndexArray[0];
            if (isServer)
            {
                RpcSyncGunIndex(currentWeaponIndex);
            }
            Spawn(weapons.List[currentWeaponIndex]);
            if (isServer)
            {
                RpcSpawnGunIn();
            }
        }

        /// <summary>
        /// Fisher-Yates shuffle. For each n from the end down to 1 it swaps slot n with a random
        /// slot in 0..n, so every order is equally likely.
        /// </summary>
        void Shuffle(int[] indexArray)
        {
            System.Random rng = new System.Random();
            int n = indexArray.Length;
            while (n > 1)
            {
                n--;
                int k = rng.Next(0, n + 1);
                int value = indexArray[k];
                indexArray[k] = indexArray[n];
                indexArray[n] = value;
            }
        }

        /// <summary>
        /// Runs only on a non-server local player and is skipped once the last weapon in the list
        /// is held.
        /// </summary>
        void AnalyzeTimeSpentWithWeapon()
        {
            if (NetworkServer.active || !isLocalPlayer){
                return;
            }
            if (currentWeaponIndex < weapons.List.Count - 1)
            {
                long secondsWithWeapon = (long) Time.time - timeStartedWeapon;
                timeStartedWeapon = (long) Time.time;
                if(CurrentWeapon != null)
                {
                    Analytics.CustomEvent("timeWithWeapon", new Dictionary<string, System.Object>()
                    {
                        {"weapon", CurrentWeapon.WeaponName },
                        {"seconds", secondsWithWeapon }
                    });
                    LogKillsWithWeapon();
                }
            }
        }

        /// <summary>
        /// Destroys the weapon locally and asks clients to destroy their copies, which also records
        /// their analytics.
        /// </summary>
        void DestroyGun()
        {
            if (CurrentWeapon != null && CurrentWeapon.gameObject != null)
            {
                Destroy(CurrentWeapon.gameObject);
                RpcClearGun();
            }
        }

        /// <summary>
        /// Rank is 1-based, so rank 3 selects index 2. Nothing changes once the last weapon in the
        /// list is held.
        /// </summary>
        public void IncrementGun(int rank)
        {
            if (currentWeaponIndex < weapons.List.Count - 1)
            {
                currentWeaponIndex = rank - 1;
                percentageIndex = rank - 1;
                DestroyGun();

                if (isServer)
                {
                    RpcSyncGunIndex(currentWeaponIndex);
                    RpcSyncPercentageIndex(currentWeaponIndex);
                }

                Spawn(weapons.List[currentWeaponIndex]);
                if (isServer)
                {
                    RpcSpawnGunIn();
                }
                // Max health is updated after the new weapon exists.
                healthManager.UpdateMaxHealth();
            }
        }

        [ClientRpc]
        public void RpcSyncGunIndex(int index)
        {
            currentWeaponIndex = index;
        }

        [ClientRpc]
        public void RpcSyncPercentageIndex(int index)
        {
            percentageIndex = index;
        }

        [ClientRpc]
        public void RpcClearGun() {
            if (CurrentWeapon != null && CurrentWeapon.gameObject != null)
            {
                AnalyzeTimeSpentWithWeapon();
                Destroy(CurrentWeapon.gameObject);
            }
        }

        /// <summary>
        /// Sets heat variables to their defaults. Used during gun switching.
        /// </summary> 
        void ResetHeatVariables()
        {
            overheated = false;
            overheatedWhenStartedFiring = false;
            currentHeat = 0;
        }
    }
}

/*
 * A debug-build-only menu, toggled by a key, whose three ClientSetting rows edit the local
 * player's NetworkPlayerInput send settings while playing. Awake subscribes to new local players
 * and makes each row write its value into the current input, if there is one. The first local
 * player also fills the rows from its values. ClientSetting keeps a slider and an optional text
 * field in step, with ignoreChanges stopping either one from re-triggering the other.
 */
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Developer
{
    public class ClientUpdateSettings : MonoBehaviour
    {
        [SerializeField] private KeyCode toggleMenuKey;
        [SerializeField] private GameObject menu;

        [SerializeField] private ClientSetting sendInterval;
        [SerializeField] private ClientSetting maxDot;
        [SerializeField] private ClientSetting minMagDelta;

        private NetworkPlayerInput input;

        void Awake()
        {
            // In other builds nothing is subscribed, and the unsubscribe in OnDestroy then removes
            // nothing.
            if (!Debug.isDebugBuild)
                return;

            GameManager.OnNewLocalPlayer += NewLocalPlayer;
            sendInterval.Setup(v => { if (input != null) input.SendInterval = v; });
            maxDot.Setup(v => { if (input != null) input.MaximumDotToSend = v; });
            minMagDelta.Setup(v => { if (input != null) input.MinimumMagDeltaToSend = v; });
        }

        void OnDestroy()
        {
            GameManager.OnNewLocalPlayer -= NewLocalPlayer;
        }

        private void NewLocalPlayer(GameObject player)
        {
            // Later local players become the target without refreshing the rows, so the rows keep
            // showing the values last set.
            bool firstLocalPlayer = input == null;
            input = player.GetComponent<NetworkPlayerInput>();
            if (firstLocalPlayer)
            {
                SetSlidersToPlayer();
            }
        }

        /// <summary>
        /// Needs input to be set; calling it before a local player exists throws.
        /// </summary>
        public void SetSlidersToPlayer()
        {
            sendInterval.Value = input.SendInterval;
            maxDot.Value = input.MaximumDotToSend;
            minMagDelta.Value = input.MinimumMagDeltaToSend;
        }

        void Update()
        {
            if (!Debug.isDebugBuild)
                return;

            if (Input.GetKeyDown(toggleMenuKey))
            {
                menu.SetActive(!menu.activeSelf);
            }
        }
    }

    [System.Serializable]
    public class ClientSetting
    {
        [SerializeField] private Slider slider;
        [SerializeField] private InputField decimalValue;
        [SerializeField] private string format = "F1";

        private bool ignoreChanges;

        /// <summary>
        /// The setter is the only accessor. It sets both controls under ignoreChanges, so their
        /// listeners return without calling onChange.
        /// </summary>
        public float Value
        {
            set
            {
                ignoreChanges = true;
                slider.value = value;
                if (decimalValue != null)
                {
                    decimalValue.text = value.ToString(format);
                }
                ignoreChanges = false;
            }
        }

        public void Setup(System.Action<float> onChange)
        {
            slider.onValueChanged.AddListener(v =>
            {
                if (ignoreChanges)
                    return;

                // The flag is set before writing the other control, so that control's listener
                // sees it and returns. For example, a slider move to 1.27 with F1 sets the text to
                // "1.3" without a second onChange.
                ignoreChanges = true;
                onChange(v);

                if (decimalValue != null)
                    decimalValue.text = v.ToString(format);
                ignoreChanges = false;
            });
            if (decimalValue == null)
                return;
            decimalValue.onValueChanged.AddListener(s =>
            {
                if (ignoreChanges)
                    return;

                float v;
                // Text that does not parse, such as a lone "-" while typing, is ignored until it
                // becomes a number.
                if(!float.TryParse(s, out v))
                    return;

                ignoreChanges = true;
                onChange(v);

                // The slider clamps to its range, while onChange has already received the
                // unclamped typed value.
                slider.value = v;
                ignoreChanges = false;
            });
        }
    }
}

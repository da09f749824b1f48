/*
 * An asset recording which server modes an item is enabled on; EnumFlags allows several modes at
 * once, with Standard and WebSockets set by default.
 */
using Assets.Scripts.Vallelio;
using Assets.Scripts.Utilities.Attributes;
using UnityEngine;

namespace Assets.Scripts.ServerChecklist
{
    [CreateAssetMenu(menuName = "Data/Server Checklist Item")]
    public class ChecklistItem : ScriptableObject
    {
        public ServerMode EnableOnModes
        {
            get { return enableOnModes; }
        }

        [SerializeField]
        [EnumFlags]
        private ServerMode enableOnModes = ServerMode.Standard | ServerMode.WebSockets;
    }
}

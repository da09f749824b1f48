/*
 * A ScriptableObject asset, created from the Data/Emote Definition menu, that extends
 * ObvitecProductDefinition with a bubble prefab and a list of emotes.
 */
using System.Collections.Generic;
using Assets.Scripts.Purchasing;
using UnityEngine;

namespace Assets.Scripts.Bundles
{
    [CreateAssetMenu(menuName = "Data/Emote Definition")]
    public class EmoteDefinition : ObvitecProductDefinition
    {
        [SerializeField] private GameObject bubble;
        [SerializeField] private List<Emote> emotes;

        public GameObject Bubble {get { return bubble; } }
        public List<Emote> Emotes { get { return emotes;} }
    }
}

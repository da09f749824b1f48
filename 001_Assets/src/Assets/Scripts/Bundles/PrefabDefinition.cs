/*
 * An asset type, created from the Data/Prefab Definition menu, that adds one prefab to
 * ObvitecProductDefinition.
 */
using Assets.Scripts.Purchasing;
using UnityEngine;

namespace Assets.Scripts.Bundles
{
    [CreateAssetMenu(menuName = "Data/Prefab Definition")]
    public class PrefabDefinition:ObvitecProductDefinition
    {
        [SerializeField] private GameObject prefab;

        public GameObject Prefab { get { return prefab; } }
    }
}

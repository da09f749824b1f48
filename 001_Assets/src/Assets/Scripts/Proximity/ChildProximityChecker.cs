/*
 * Shows or hides an object's visuals when networking changes its local visibility, by toggling
 * renderers instead of deactivating objects.
 */
using Assets.Scripts.Proximity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace Assets.Scripts.Proximity
{
    [DisallowMultipleComponent]
    public class ChildProximityChecker : NetworkBehaviour
    {
        public override void OnSetLocalVisibility(bool vis)
        {
            SetVis(gameObject, vis);
        }

        /// <summary>
        /// Recurses depth-first through every descendant and toggles each Renderer on them, so
        /// nested child meshes follow the parent.
        /// </summary>
        private static void SetVis(GameObject go, bool vis)
        {
            foreach (Renderer r in go.GetComponents<Renderer>())
            {
                r.enabled = vis;
            }

            for (int i = 0; i < go.transform.childCount; ++i)
            {
                SetVis(go.transform.GetChild(i).gameObject, vis);
            }
        }
    }
}

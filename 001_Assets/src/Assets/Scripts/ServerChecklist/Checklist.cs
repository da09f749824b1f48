/*
 * An inspector-only holder for a list of checklist items and a timeout value.
 */
using UnityEngine;

namespace Assets.Scripts.ServerChecklist
{
    public class Checklist : MonoBehaviour
    {
        [SerializeField]
        private ChecklistItem[] list;

        [SerializeField]
        private float timeout;
    }
}

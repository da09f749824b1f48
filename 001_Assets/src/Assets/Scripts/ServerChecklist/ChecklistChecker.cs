/*
 * Holds inspector flags and one checklist item; Check has an empty body, so calling it changes
 * nothing.
 */
using UnityEngine;

namespace Assets.Scripts.ServerChecklist
{
    public class ChecklistChecker : MonoBehaviour
    {
        [SerializeField]
        private bool checkOnAwake;

        [SerializeField]
        private bool checkOnStart;

        [SerializeField]
        private bool ignoreMultiple;

        [SerializeField]
        private ChecklistItem item;

        public void Check()
        {
        }
    }
}

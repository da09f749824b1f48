/*
 * On click, polls VersionChecker.VersionPassed once a second and invokes OnPlay either when it
 * passes or when the wait times out.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Vallelio;
using UnityEngine.Events;

namespace Assets.Scripts.UITools
{
    public class GameplayPlayButton : MonoBehaviour
    {
        public UnityEvent OnPlay;

        IEnumerator WaitForVersion()
        {
            // The time check comes before each one-second wait. If the version never passes, the
            // checks at roughly 0 through 5 seconds fail and OnPlay fires about 6 seconds after
            // the click.
            float endTime = Time.time + 5.0f;

            while (!VersionChecker.VersionPassed)
            {
                if (Time.time > endTime)
                    break;

                yield return new WaitForSeconds(1.0f);
            }

            if (OnPlay != null)
                OnPlay.Invoke();
        }

        public void OnClick()
        {
            StartCoroutine(WaitForVersion());
        }
    }
}

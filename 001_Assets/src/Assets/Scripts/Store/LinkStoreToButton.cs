/*
 * A button that opens the persistent store panel and hides itself when no store instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Store
{
    public class LinkStoreToButton : MonoBehaviour
    {
        public void OnClick()
        {
            GameObject store = StoreManager.Instance.gameObject;

            if (store != null)
            {
                // Turning on raycast blocking and interaction lets the panel take input before the
                // open animation starts.
                CanvasGroup cg = store.GetComponent<CanvasGroup>();
                cg.blocksRaycasts = true;
                cg.interactable = true;
                store.GetComponent<StoreAnimation>().OpenShop();
            }
        }

        private void Start()
        {
            // StoreManager never sets Instance while a server is active, so the button stays
            // hidden there.
            if (StoreManager.Instance == null)
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
                GetComponent<Button>().onClick.AddListener(OnClick);
            }
        }
    }
}

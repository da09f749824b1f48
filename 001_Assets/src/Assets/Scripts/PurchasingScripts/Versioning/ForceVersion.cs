/*
 * Treats the client as current only when its version string equals the server's exactly. It shows
 * the update UI otherwise and can open the store page.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceVersion : MonoBehaviour
{
    public GameObject updateGameUI;

	public bool CheckVersion(string clientVerStr, string serverVerStr)
    {
		bool status = true;
		
		// System.Version throws on malformed strings. "1.2" and "1.2.0" compare as unequal,
		// because the missing build part is -1.
		System.Version clientVer = new System.Version(clientVerStr);
		System.Version serverVer = new System.Version(serverVerStr);
		status = (clientVer.CompareTo(serverVer) == 0);
		
		updateGameUI.SetActive(!status);
		
		return status;
		
	}

	public void OpenAppStore()
    {
		Application.OpenURL("https://play.google.com/store");
	}
}

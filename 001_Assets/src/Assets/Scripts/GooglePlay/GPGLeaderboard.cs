using UnityEngine;

public class GPGLeaderboard : MonoBehaviour
{

    /// <summary>
    /// Reachable only on mobile, since Awake hides this object elsewhere.
    /// </summary>
    public void ShowLeaderboard()
	 {
		ObvitecPlayServices.Instance.ShowLeaderBoards();
	}


    //Only runs Google Play Services on mobile devices... (Since it seems to crash on Windows Executables for some reason.)
    void Awake()
    {
        if (!Application.isMobilePlatform)
            gameObject.SetActive(false);
    }
}

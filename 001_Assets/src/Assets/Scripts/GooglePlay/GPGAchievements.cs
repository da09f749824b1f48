using UnityEngine;

public class GPGAchievements : MonoBehaviour {

	/// <summary>
	/// Reachable only on mobile, since Awake hides this object elsewhere.
	/// </summary>
	public void ShowAchievements()
    {
        ObvitecPlayServices.Instance.ShowAchievement();
    }

    void Awake()
    {
        //Only runs Google Play Services on mobile devices... (Since it seems to crash on Windows Executables for some reason.)
        if (!Application.isMobilePlatform)
            gameObject.SetActive(false);
    }
}

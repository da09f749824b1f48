/*
 * Wraps Google Play Games behind Unity's Social API as a singleton. Awake activates the Play Games
 * platform with a default configuration and starts sign-in, whose result is only logged. Every
 * other call first checks that the local user is authenticated and otherwise does nothing.
 * Leaderboard, achievement and score calls made before sign-in completes are therefore dropped.
 */
using Assets.Scripts.Utilities;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class ObvitecPlayServices: Singleton<ObvitecPlayServices>
{
    /// <summary>
    /// Hides the base Instance so callers get this type; the getter casts the shared mInstance
    /// field.
    /// </summary>
    public static new ObvitecPlayServices Instance {
        get {
            return mInstance as ObvitecPlayServices;
        }
        set {
            mInstance = value;
        }
    }

    /// <summary>
    /// Set to true and not changed in this class, so Awake always runs the setup.
    /// </summary>
    bool AuthenticatedOnStart = true;

    public new void Awake()
    {
        if (AuthenticatedOnStart)
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            // Activate makes Play Games the provider behind Social, so the Social calls below
            // reach it.
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(this.ProcessAuth);
        }
    }

    void ProcessAuth(bool success)
    {
        if(success)
        {
            Debug.Log("Succeded to Login");
        }
        else
        {
            Debug.Log("Failed to login");
        }
    }

    public bool isAuthenticated
    {
        get { return Social.localUser.authenticated; }
    }

    public void ShowLeaderBoards()
    {
        if (isAuthenticated)
        {
            Social.ShowLeaderboardUI();
        }
    }

    public void ShowAchievement()
    {
        if (isAuthenticated)
        {
            Social.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// Returns false when not authenticated. Otherwise it returns whatever the report callback has
    /// stored in reported by the time ReportScore returns.
    /// </summary>
    public bool SetScoreToLeaderBoard(int score, string board)
    {
        bool reported = false;
        if (isAuthenticated)
        {
            Social.ReportScore(score, board, success =>
            {
                reported = success;
            });
        }
        return reported;
    }

    public void UnlockAchievement(string ID)
    {
        if (isAuthenticated)
        {
            // Progress 100 reports the achievement as fully complete.
            Social.ReportProgress(ID, 100, success =>
            {
                return;
            });
        }
    }

    public void IncrementAchievement(string ID, int increment, int max)
    {
        if (isAuthenticated)
        {

            // Calls the Play Games instance directly rather than going through Social; the max
            // argument is not passed on.
            PlayGamesPlatform.Instance.IncrementAchievement(ID, increment, success =>
            {
                return;
            });
        }
    }
}

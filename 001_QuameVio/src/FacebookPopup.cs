/*
 * Runs the social-network login prompt and what follows it. Open queues the popup and wires its
 * confirm and cancel events; confirm checks connectivity, then asks the scene's social service to
 * log in. On success the player gets a one-time coin reward, and the active scene is reloaded once
 * the reward popup closes (or at once if the reward was already paid). The static fields keep the
 * open location and a one-shot reload skip between these calls.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

public class FacebookPopup : ConfirmCancelPopup {

    /// <summary>
    /// Localized notice whose first field is filled with the reward amount in Start.
    /// </summary>
    public TextWithFieldLocalizer coinRewardNotice;

    /// <summary>
    /// Set by Open and later passed to the login call, so it holds the location of the latest Open.
    /// </summary>
    public static string currentLocation;
    /// <summary>
    /// One-shot flag: when true, the next ReloadScene call clears it and skips that reload.
    /// </summary>
    public static bool skipReloadThisTime = false;

    private static MBZallaVanSocialService m_socialService = null;
    /// <summary>
    /// Searches the scene once and caches the result. The search runs again on every access while
    /// no service has been found.
    /// </summary>
    private static MBZallaVanSocialService socialService
    {
        get
        {
            if (m_socialService == null)
            {
                m_socialService = GameObject.FindObjectOfType<MBZallaVanSocialService>();
            }

            return m_socialService;
        }
    }

    private void Start()
    {

        // Fills the notice with the reward amount formatted by MiscUtils, then asks the localizer
        // to redraw the text.
        coinRewardNotice.fields[0] = "" + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"]);
        coinRewardNotice.PushRefresh();
    }

    /// <summary>
    /// Each Open adds one handler to each event and Close removes one. Calling Open twice without a
    /// Close leaves the handlers attached twice, so they fire twice.
    /// </summary>
    public static void Open(string location)
    {
        currentLocation = location;

        var popup = PopupService.instance.GetPopup<FacebookPopup>("FacebookPopup");
        popup.CancelEvent += Close;
        popup.ConfirmEvent += OnFacebookButtonClicked;
        PopupService.instance.QueuePopup(popup);
    }

    public static void Close()
    {
        var popup = PopupService.instance.GetPopup<FacebookPopup>("FacebookPopup");
        popup.CancelEvent -= Close;
        popup.ConfirmEvent -= OnFacebookButtonClicked;
        PopupService.instance.ClosePopup(popup);
    }

    public static void OnFacebookButtonClicked()
    {
        // Without a connection, only the no-connection popup is shown: no analytics are sent and
        // no login is attempted.
        if(!InternetChecker.hasConnection)
        {
            OpenNoConnectionPopup();
            return;
        }

        Sony.Analytics.SwrveNamedEvent("FB_connect_button", null);
        Sony.Analytics.Basic_Event("fb_btn_connect_menu");
        socialService.Login(currentLocation, OnLoginResult, false);
    }

    /// <summary>
    /// Callback from the social service's Login.
    /// </summary>
    static void OnLoginResult(bool success)
    {
        if (success)
        {
            DebugLogger.Log("Login Success");

            LogIt.Tom("ALEX, you should add analytics here.", null);

            // If the current buddy is Stella but the save data says Stella is not unlocked, the
            // buddy is swapped.
            if(!QuameVio.ZallaVan.SaveService.instance.playerData.hasUnlockedStella && BuddyManager.currentBuddyName == "Stella")
            {
                BuddyManager.SwapBuddy();
            }

            // The flag is set and saved together with the coin credit, so the reward is paid at
            // most once per save.
            if(!QuameVio.ZallaVan.SaveService.instance.playerData.hasReceivedFacebookCoins)
            {
                QuameVio.ZallaVan.SaveService.instance.playerData.hasReceivedFacebookCoins = true;
                QuameVio.ZallaVan.SaveService.instance.playerData.freeCoinsReceived += GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"];

                QuameVio.ZallaVan.SaveService.instance.Save();
                // Delays the reload until the reward popup closes, so the player sees the reward
                // first.
                QuameVio.ZallaVan.PurchaseSuccessfulPopup.OnCloseEvent += ReloadScene;
                QuameVio.ZallaVan.PurchaseSuccessfulPopup.Open(GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"], true, QuameVio.ZallaVan.GenericRewardType.COINS, TrackedBoosterType.None);
            }
            else
            {
                ReloadScene();
            }
        }
        else
        {
            DebugLogger.Log("Login Failed");
            // The service is logged out before the error popup opens.
            socialService.Logout(null);
            OpenConnectionFailedPopup();
        }
    }

    static void ReloadScene()
    {
        if (skipReloadThisTime)
        {
            skipReloadThisTime = false;
            return;
        }

        // Reloads the active scene by name through the loading screen.
        QuameVio.BubbleShooter.LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Like Open and Close, the confirm handler is added on open and removed on close. This keeps
    /// at most one handler attached across repeated failures.
    /// </summary>
    static void OpenConnectionFailedPopup()
    {
        var popup = PopupService.instance.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
        popup.ConfirmEvent += OnConnectionFailedPopupConfirmClicked;
        PopupService.instance.OpenPopup(popup);
    }

    static void OnConnectionFailedPopupConfirmClicked()
    {
        CloseConnectionFailedPopup();
    }

    static void CloseConnectionFailedPopup()
    {
        var popup = PopupService.instance.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
        popup.ConfirmEvent -= OnConnectionFailedPopupConfirmClicked;
        PopupService.instance.ClosePopup(popup);
    }

    static void OpenNoConnectionPopup()
    {
        var popup = PopupService.instance.GetPopup<ConfirmPopup>("NoConnectionPopup");
        popup.ConfirmEvent += OnNoConnectionPopupConfirmClicked;
        PopupService.instance.OpenPopup(popup);
    }

    static void OnNoConnectionPopupConfirmClicked()
    {
        CloseNoConnectionPopup();
    }

    static void CloseNoConnectionPopup()
    {
        var popup = PopupService.instance.GetPopup<ConfirmPopup>("NoConnectionPopup");
        popup.ConfirmEvent -= OnNoConnectionPopupConfirmClicked;
        PopupService.instance.ClosePopup(popup);
    }

}

/*
 * Shows a star chest reward. SetRewards fills the coin label and picks one booster icon for each
 * of two reward slots, and the popup then waits for the player to tap the chest. OnIntroStart
 * hides the reward and the close button and resets the chest animation. A tap locks the chest
 * button, reveals the reward, triggers the open animation and starts a coroutine that fades in the
 * reward and the close button, which becomes clickable only when the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.ZallaVan;

using QuameVio.BubbleShooter;

/// <summary>
/// Star Chest Rewards
///
/// Popup for Chest
/// </summary>
public class StarChestRewardPopup : ClosePopup
{
    [SerializeField]private Button m_chestButton;
    [SerializeField]private Animator m_chestAnimation;
    [SerializeField]private GameObject m_currencyReward;

    [SerializeField]private TextWithFieldLocalizer m_coinPrizeLabelUi;
    [SerializeField]private TextWithFieldLocalizer m_leftPrizeLabelUi;
    [SerializeField]private TextWithFieldLocalizer m_rightPrizeLabelUi;

    /// <summary>
    /// SetRewards picks icons from both arrays by reward type, so each array needs at least six
    /// entries; index 2 is shared by both spin rewards.
    /// </summary>
    [SerializeField]
    private Image[] m_boosterLeft;
    [SerializeField]
    private Image[] m_boosterRight;

    [SerializeField] protected float fadeInTime = 1f;

    #region setup
    /// <summary>
    /// Each side first hides all its icons and then shows at most one. An unmatched reward type
    /// shows no icon, but its label still shows the quantity. For unlimited hearts, a quantity of 2
    /// is shown as "120".
    /// </summary>
    public void SetRewards(int coinAmount, BoosterRewardTouple reward1, BoosterRewardTouple reward2)
    {
        m_coinPrizeLabelUi.fields[0] = coinAmount.ToString();
        m_coinPrizeLabelUi.PushRefresh();
        foreach (Image image in m_boosterLeft)
        {
            image.gameObject.SetActive(false);
        }
        // The default label text is the raw quantity; only the hearts case overwrites it.
        m_leftPrizeLabelUi.fields[0] = reward1.quantity.ToString();

        switch (reward1.reward)
        {

            case GenericRewardType.UNLIMITED_HEART_HOURS:
                {
                    //convert hours to minutes
                    m_leftPrizeLabelUi.fields[0] = ((reward1.quantity * 60f).ToString());
                    m_boosterLeft[0].gameObject.SetActive(true);
                }

                break;
            case GenericRewardType.PLUS_BUBBLE_BOOSTER:

                m_boosterLeft[1].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_MEGA_SPIN:

                m_boosterLeft[2].gameObject.SetActive(true);

                break;
            case GenericRewardType.PREMIUM_SPIN_BOOSTER:

                m_boosterLeft[2].gameObject.SetActive(true);

                break;

            case GenericRewardType.SPELL_CHECKER_BOOSTER:

                m_boosterLeft[3].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_SOLVE:

                m_boosterLeft[4].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_VOWEL:
                m_boosterLeft[5].gameObject.SetActive(true);
                break;
            default:
                break;
        }
        m_leftPrizeLabelUi.PushRefresh();
        foreach (Image image in m_boosterRight)
        {
            image.gameObject.SetActive(false);
        }
        m_rightPrizeLabelUi.fields[0] = reward2.quantity.ToString();

        switch (reward2.reward)
        {

            case GenericRewardType.UNLIMITED_HEART_HOURS:
                {
                    //convert hours to minutes
                    m_rightPrizeLabelUi.fields[0] = ((reward2.quantity * 60f).ToString());
                    m_boosterRight[0].gameObject.SetActive(true);
                }

                break;
            case GenericRewardType.PLUS_BUBBLE_BOOSTER:

                m_boosterRight[1].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_MEGA_SPIN:

                m_boosterRight[2].gameObject.SetActive(true);

                break;
            case GenericRewardType.PREMIUM_SPIN_BOOSTER:

                m_boosterRight[2].gameObject.SetActive(true);

                break;

            case GenericRewardType.SPELL_CHECKER_BOOSTER:

                m_boosterRight[3].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_SOLVE:

                m_boosterRight[4].gameObject.SetActive(true);

                break;
            case GenericRewardType.IN_GAME_VOWEL:
                m_boosterRight[5].gameObject.SetActive(true);
                break;
            default:
                break;
        }
        m_rightPrizeLabelUi.PushRefresh();

    }
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();

        if(m_chestButton)
        {
            m_chestButton.onClick.AddListener(OnChestClicked);
        }
    }

    protected override void OnDisable()
    {
        if(m_chestButton)
        {
            m_chestButton.onClick.RemoveListener(OnChestClicked);
        }

        // Hides the revealed reward on disable so it is not visible before the chest is opened
        // again; ResetVisuals also hides it at intro start.
        if (m_currencyReward)
            m_currencyReward.SetActive(false);

        base.OnDisable();
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();
        ResetVisuals();
    }

    /// <summary>
    /// Undoes the changes made by OnChestClicked and FadeInOkButton, so a reused popup starts with
    /// the chest closed and tappable.
    /// </summary>
    private void ResetVisuals()
    {
        closeButton.gameObject.SetActive(false);
        m_currencyReward.SetActive(false);
        m_chestButton.interactable = true;
        m_chestAnimation.SetTrigger("Reset");
    }

    private void OnChestClicked()
    {
        // Disabled first so a second tap cannot start another fade coroutine; ResetVisuals enables
        // it again.
        m_chestButton.interactable = false;
        OpenChest();
        if(m_chestAnimation)
            m_chestAnimation.SetTrigger("Open");
    }

    private void OpenChest()
    {
        m_currencyReward.SetActive(true);
        StartCoroutine(FadeInOkButton(fadeInTime));
    }

    /// <summary>
    /// The close button stays visible but unclickable during the fade, so the popup cannot be
    /// dismissed before the reward is fully shown.
    /// </summary>
    private IEnumerator FadeInOkButton(float fadeTime)
    {
        closeButton.gameObject.SetActive(true);
        closeButton.interactable = false;
        Image okImage = closeButton.GetComponent<Image>();
        Text okText = closeButton.GetComponentInChildren<Text>();
        Image[] currencyImages = m_currencyReward.GetComponentsInChildren<Image>();
        Text currencyText = m_currencyReward.GetComponentInChildren<Text>();

        Color imageColor = okImage.color;
        // This is only a default: when the button has no child Text, the colour is computed each
        // frame but never applied.
        Color textColor = Color.black;
        if (okText != null)
            textColor = okText.color;
        Color currencyTextColor = currencyText.color;
        // Every reward image is tinted plain white with the fading alpha, which replaces its
        // previous colour. The reward text keeps its own RGB, and only its alpha changes.
        Color currencyColor = Color.white;
        float timeElapsed = 0;

        while (timeElapsed <= fadeTime)
        {
            // Alpha is the clamped fraction of fadeTime that has elapsed. For example, with
            // fadeTime 1, after 0.5 counted seconds the alpha is 0.5.
            float alpha = Mathf.Lerp(0f, 1f, Mathf.Clamp01((timeElapsed / fadeTime)));
            imageColor.a = alpha;
            textColor.a = alpha;
            currencyColor.a = alpha;
            currencyTextColor.a = alpha;
            okImage.color = imageColor;
            if (okText != null)
                okText.color = textColor;

            foreach (Image image in currencyImages)
            {
                image.color = currencyColor;
            }

            currencyText.color = currencyTextColor;

            yield return new WaitForEndOfFrame();
            // The timer advances by the fixed timestep once per rendered frame, not by that
            // frame's real duration. With a 0.02 step and fadeTime 1, the loop runs about 51
            // frames before the button is enabled.
            timeElapsed += Time.fixedDeltaTime;
        }

        closeButton.interactable = true;
    }
}

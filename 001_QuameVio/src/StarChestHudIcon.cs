/*
 * Shows star-chest progress as a count over STARCHEST_UNLOCK_QUANTITY, read from saved player
 * data. FlyStars spawns a star animation at a map node. Each star it reports becomes a flying star
 * that is tweened to flyToTarget and adds one to the count when it arrives. flyingStars counts
 * animations still running: star spawns and ShouldOpenChest raise it, and FinishStar and
 * ActuallyOpenPopup lower it. OpenStarChestRewardPopup spends one chest's worth of stars, grants
 * gold and two boosters, moves the chest, then opens the reward popup; closing that popup puts the
 * chest back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;

public class StarChestHudIcon : MonoBehaviour
{
    [SerializeField] private Text m_progrssText;
    [SerializeField] private ImageFillMeter m_progrssBar;
    [SerializeField] private ParticleSystem m_fillBurstSystem;

    public Transform arrowPlacement;

    public Transform flyToTarget;
    [SerializeField]
    private StarAnimationParent m_starAnimationParent;

    public Button infoButton;

    public Transform chestParent;
    public Transform chestTarget;
    public Transform chest;
    public GameObject poof;

    [SerializeField]
    private float m_chestOpenTime;

    [SerializeField]
    private GameObject m_starCollectionObject;

    [HideInInspector]
    public int flyingStars = 0;

    int m_starCount = 0;

    void Awake()
    {
        // Stars still waiting to fly are subtracted so the bar starts where it was before they
        // arrive. For example, 7 saved with 2 about to be shown and a quantity of 10 gives 5/10,
        // and StarAdded adds the last 2.
        m_starCount = SaveService.instance.playerData.currentStarCountForChest - SaveService.instance.playerData.starsAboutToBeShown;
        // The float cast avoids integer division, which would give 0 for any count below the
        // quantity.
        m_progrssBar.SetInitialValue(m_starCount / (float)GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"]);
        UpdateProgressText();
        // Paired with UnBind in OnDestroy.
        Bind();
    }

    void OnDestroy()
    {
        UnBind();
    }

    void Bind()
    {
        infoButton.onClick.AddListener(OpenStarChestInfoPopup);
    }

    void UnBind()
    {
        infoButton.onClick.RemoveListener(OpenStarChestInfoPopup);
    }

    void UpdateAmount()
    {
        m_starCount = SaveService.instance.playerData.currentStarCountForChest - SaveService.instance.playerData.starsAboutToBeShown;
        m_progrssBar.fillAmount = m_starCount / (float)GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"];
        UpdateProgressText();
    }

    void StarAdded()
    {
        // Only the shown count changes here; the saved count already includes these stars.
        m_starCount++;
        m_progrssBar.fillAmount = m_starCount / (float)GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"];
        UpdateProgressText();
        m_fillBurstSystem.Play(true);
    }

    void UpdateProgressText()
    {
        if(m_progrssText != null)
        {
            m_progrssText.text = m_starCount + "/" + GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"];
        }
    }

    public bool ShouldFlyStars()
    {
        return SaveService.instance.playerData.starsAboutToBeShown > 0;
    }

    public bool ShouldOpenChest()
    {
        // A true result also raises flyingStars. That is balanced only when the chest move in
        // OpenStarChestRewardPopup completes and calls ActuallyOpenPopup.
        bool shouldOpen = SaveService.instance.playerData.currentStarCountForChest >= GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"];

        if(shouldOpen)
        {
            flyingStars++;
        }

        return shouldOpen;
    }

    public void OpenStarChestInfoPopup()
    {
        ClosePopup popup = PopupService.instance.GetPopup<ClosePopup>("StarChestFTUEPopUp");
        // The handler is removed again in CloseStarChestInfoPopup, so it does not pile up across
        // openings.
        popup.CloseEvent += CloseStarChestInfoPopup;
        PopupService.instance.OpenPopup(popup);
    }

    void CloseStarChestInfoPopup()
    {
        ClosePopup popup = PopupService.instance.GetPopup<ClosePopup>("StarChestFTUEPopUp");
        popup.CloseEvent -= CloseStarChestInfoPopup;
        PopupService.instance.ClosePopup(popup);
    }

    public void OpenStarChestRewardPopup()
    {
        // Leftover stars carry over. For example, 12 with a quantity of 10 leaves 2, and
        // UpdateAmount then shows 2/10.
        SaveService.instance.playerData.currentStarCountForChest -= GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"];
        SaveService.instance.playerData.totalCollectedStarChests++;

        UpdateAmount();

        // Only entries 0 and 1 are read below.
        List<BoosterRewardTouple> boosters = StarChestRewardSystem.instance.GetBoosters(2);
        int gold = StarChestRewardSystem.instance.GetGold();

        SaveService.instance.playerData.PurchaseCoins(gold, "starchest_reward", CoinEffector.STAR_CHEST);
        // Unlimited-heart rewards are added as time; any other reward is mapped to a tracked
        // booster, with its quantity cast to int.
        if(boosters[0].reward == GenericRewardType.UNLIMITED_HEART_HOURS)
        {
            UnlimitedLivesChecker.Instance.AddUnlimitedHeartsTime(boosters[0].quantity);
        }
        else
        {
            SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterTypeHelpers.GenericToTracked(boosters[0].reward), (int)boosters[0].quantity);
        }

        if(boosters[1].reward == GenericRewardType.UNLIMITED_HEART_HOURS)
        {
            UnlimitedLivesChecker.Instance.AddUnlimitedHeartsTime(boosters[1].quantity);
        }
        else
        {
            SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterTypeHelpers.GenericToTracked(boosters[1].reward), (int)boosters[1].quantity);
        }
        
        Sony.Analytics.StarChest_Event(SaveService.instance.playerData.totalCollectedStarChests, gold, boosters);

        StarChestRewardPopup rewardPopup = PopupService.instance.GetPopup<StarChestRewardPopup>("StarRewardChestPopup");
        rewardPopup.SetRewards(gold, boosters[0], boosters[1]);

        rewardPopup.CloseEvent += CloseStarChestRewardPopup;

        // Rewards are already granted; the popup stays hidden until the chest move completes.
        rewardPopup.gameObject.SetActive(false);

        // Move and scale share m_chestOpenTime, and only the move's completion opens the popup.
        chest.DOMove(chestTarget.position, m_chestOpenTime).SetEase(Ease.Linear).onComplete = ActuallyOpenPopup;
        chest.DOScale(Vector3.one * 3.6f, m_chestOpenTime).SetEase(Ease.Linear);
    }

    void ActuallyOpenPopup()
    {
        StarChestRewardPopup rewardPopup = PopupService.instance.GetPopup<StarChestRewardPopup>("StarRewardChestPopup");
        PopupService.instance.OpenPopup(rewardPopup);
        poof.SetActive(false);
        chest.gameObject.SetActive(false);

        flyingStars--;
    }

    void CloseStarChestRewardPopup()
    {
        StarChestRewardPopup rewardPopup = PopupService.instance.GetPopup<StarChestRewardPopup>("StarRewardChestPopup");
        rewardPopup.CloseEvent -= CloseStarChestRewardPopup;

        PopupService.instance.ClosePopup(rewardPopup);

        // Puts the chest back under chestParent at the local origin and unit scale, undoing the
        // 3.6 scale from the open tween.
        chest.SetParent(chestParent);
        chest.localPosition = Vector3.zero;
        chest.localScale = Vector3.one;
        poof.SetActive(true);
        chest.gameObject.SetActive(true);
    }

    public void FlyStars(Transform targetNode)
    {
        if(targetNode != null)
        {
            // The animation is spawned as a child of this icon at the node's world position. Its
            // StartFlyTo callback launches each flying star.
            StarAnimationParent starRewardStarter = Instantiate(m_starAnimationParent, targetNode.position, Quaternion.identity, transform);
            starRewardStarter.StartFlyTo += StarFlyingStartAt;
            StartCoroutine(StartStarFlySequence(starRewardStarter));
        }
        
    }

    void StarFlyingStartAt(Transform star)
    {
        Transform flyingStar = Instantiate(m_starCollectionObject, star.position, star.rotation, transform.parent).transform;

        // The star arrives after 1 s and calls StarAdded; its scale-out lasts 1.5 s, so FinishStar
        // always comes later.
        flyingStar.DOMove(flyToTarget.position, 1f).SetEase(Ease.InOutCubic).onComplete = StarAdded;
        flyingStar.DORotate(Vector3.zero, 1f);
        flyingStar.DOScale(Vector3.zero, 1.5f).SetEase(Ease.InBack).onComplete = FinishStar;
    }

    private IEnumerator StartStarFlySequence(StarAnimationParent starStarter)
    {
        // star2 always shows, star1 shows when more than 1 star is waiting, and star3 when more
        // than 2 are waiting. For example, 3 shows all three with two 0.1 s pauses and adds 3 to
        // flyingStars.
        starStarter.star1.gameObject.SetActive(false);
        starStarter.star2.gameObject.SetActive(false);
        starStarter.star3.gameObject.SetActive(false);
        flyingStars++;

        if(SaveService.instance.playerData.starsAboutToBeShown > 1)
        {
            starStarter.star1.gameObject.SetActive(true);
            flyingStars++;
            yield return new WaitForSeconds(0.1f);
        }

        starStarter.star2.gameObject.SetActive(true);

        if(SaveService.instance.playerData.starsAboutToBeShown > 2)
        {
            yield return new WaitForSeconds(0.1f);
            starStarter.star3.gameObject.SetActive(true);
            flyingStars++;
        }

        // Cleared so that ShouldFlyStars turns false and later refreshes show the full saved
        // count.
        SaveService.instance.playerData.starsAboutToBeShown = 0;

    }

    private void FinishStar()
    {
        flyingStars--;
    }
}

/*
 * Builds a scrollable list of friends for sending or requesting lives, one SendOrRequestLivesItem
 * per id in friendIds, with names and pictures fetched from socialService. Item toggles and a
 * select-all toggle keep each other in sync, and each handler unbinds all toggle listeners while
 * it changes the others so the changes do not echo back. Pressing send blocks input, plays exit
 * animations on the selected items, slides the unselected ones up into the freed slots, and then
 * raises SentEvent with the selected ids. Everything set up in OnIntroStart is torn down in
 * OnOutroEnd, which destroys the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

public class SendOrRequestLivesItem : MonoBehaviour
{
    [SerializeField] private RawImage m_rawImage = null;
    [SerializeField] private Texture2D m_defaultImage = null;
    [SerializeField] private Text m_nameText = null;
    [SerializeField] private Toggle m_toggle = null;
    [SerializeField] private GameObject m_toggleSelectedObj = null;
    [SerializeField] private Animator m_animator = null;

    public string userId { get; private set; }
    public Toggle toggle { get { return m_toggle; } }

    private void OnEnable()
    {
        // This listener stays bound while the popup's UnbindToggles runs, since that only removes
        // the popup's own handler, so the selected marker still follows every toggle change.
        toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnDisable()
    {
        toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }

    public void SetId(string userId)
    {
        this.userId = userId;
    }

    public void SetName(string name)
    {
        m_nameText.text = name;
    }

    public void SetToggle(bool enable)
    {
        m_toggle.isOn = enable;
    }

    public void SetImage(Texture2D texture)
    {
        // A repeated texture returns early so it does not restart the fade; a null texture fades
        // to m_defaultImage instead.
        if (m_rawImage.texture == texture)
        {
            return;
        }

        if (texture == null)
        {
            StartCoroutine(FadeOutAndIn(m_defaultImage));
        }
        else
        {
            StartCoroutine(FadeOutAndIn(texture));
        }
    }

    private IEnumerator FadeOutAndIn(Texture2D newImage)
    {
        // Runs two phases of 0.25 s each on unscaled time, so the fade continues even when
        // Time.timeScale is 0; the texture is swapped between the phases.
        float elapsedTime = 0.0f;
        float duration = 0.25f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.unscaledDeltaTime;

            Color newColor = m_rawImage.color;
            // Alpha is computed from start 1 with change -1 here, and from 0 with change 1 in the
            // second loop, matching the start-and-change arguments EaseOutCirc takes below.
            newColor.a = Interpolate.Linear(1.0f, -1.0f, elapsedTime, duration);
            m_rawImage.color = newColor;

            yield return null;
        }
        m_rawImage.texture = newImage;

        elapsedTime = 0.0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.unscaledDeltaTime;

            Color newColor = m_rawImage.color;
            newColor.a = Interpolate.Linear(0.0f, 1.0f, elapsedTime, duration);
            m_rawImage.color = newColor;

            yield return null;
        }
    }

    private void OnToggleChanged(bool isOn)
    {
        if (m_toggleSelectedObj != null)
        {
            m_toggleSelectedObj.SetActive(isOn);
        }
    }

    public void PlayExitAnimation()
    {
        m_animator.SetTrigger("Play");
    }
}

public class SendOrRequestLivesPopup : ClosePopup
{
    [SerializeField] private Transform m_attachPoint = null;
    [SerializeField] private SendOrRequestLivesItem m_itemPrefab = null;
    [SerializeField] private Toggle m_selectAllToggle = null;
    [SerializeField] private Button m_sendButton = null;
    [SerializeField] private RectTransform m_viewport = null;
    [SerializeField] private GameObject m_inputBlocker = null;
    /// <summary>
    /// The viewport height never drops below this value, however few items there are.
    /// </summary>
    [SerializeField] private float m_viewportMinHeight = 830.0f;
    [SerializeField] private float m_itemHeight = 183.3f;
    [SerializeField] private float m_itemInterval = 34.0f;

    public event System.Action<string[]> SentEvent;

    private List<SendOrRequestLivesItem> m_items = new List<SendOrRequestLivesItem>();

    public ISocialService socialService { get; set; }
    public string[] friendIds { get; set; }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();
        // Without a social service nothing is built or bound: no items, no send listener, and the
        // input blocker keeps its current state.
        if (socialService == null)
        {
            Debug.LogWarning("Social Service is null... assumming testing...");
            return;
        }

        if (friendIds != null)
        {
            for (int i = 0; i < friendIds.Length; i++)
            {
                string userId = friendIds[i];
                SendOrRequestLivesItem item = Instantiate(m_itemPrefab, m_attachPoint);
                item.transform.localPosition = new Vector3(0.0f, GetItemLocalYPosition(i), 0.0f);
                item.transform.localScale = Vector3.one;
                item.SetId(userId);

                item.SetName(socialService.GetName(userId));
                m_items.Add(item);

                // The picture arrives through a callback, and `if (item)` uses Unity's
                // destroyed-object check so a reply arriving after OnOutroEnd destroyed the row is
                // ignored.
                socialService.GetProfilePicture(userId, delegate(string pictureUserId, Texture2D profilePicture) {
                    if (item)
                    {
                        item.SetImage(profilePicture);
                    }
                });
            }
        }

        ResizeViewport();
        BindToggles();
        m_sendButton.onClick.AddListener(OnSendClicked);
        m_inputBlocker.SetActive(false);
    }

    private void ResizeViewport()
    {
        // Counts the viewport's own children: 5 children give 5 × 183.3 + 4 × 34 = 1052.5, which
        // is above the 830 minimum, while with none the sum is -34 and 830 is used.
        float totalHeight = m_viewport.transform.childCount * m_itemHeight + (m_viewport.transform.childCount - 1) * m_itemInterval;
        float newHeight = Mathf.Max(m_viewportMinHeight, totalHeight);
        m_viewport.sizeDelta = new Vector2(m_viewport.sizeDelta.x, newHeight);
    }

    private float GetItemLocalYPosition(int index)
    {
        float half = m_itemHeight / 2.0f;
        // Returns the centre of a slot counting down from the top, with slots m_itemHeight +
        // m_itemInterval apart; with 183.3 and 34, index 0 gives -91.65 and index 1 gives -308.95.
        return ((index + 1) * m_itemHeight + (index * m_itemInterval)) * -1.0f + half;
    }

    protected override void OnOutroEnd()
    {
        base.OnOutroEnd();
        if (m_sendButton)
        {
            // Pairs with the AddListener in OnIntroStart so a reopened popup does not send twice.
            m_sendButton.onClick.RemoveListener(OnSendClicked);
        }
        UnbindToggles();
        foreach (SendOrRequestLivesItem item in m_items)
        {
            Destroy(item.gameObject);
        }
        // Clearing matters because BindToggles and the send helpers iterate m_items, and destroyed
        // rows left in it would be reached on the next showing.
        m_items.Clear();
    }

    private void BindToggles()
    {
        foreach (SendOrRequestLivesItem item in m_items)
        {
            item.toggle.onValueChanged.AddListener(OnItemToggleChanged);
        }
        m_selectAllToggle.onValueChanged.AddListener(OnSelectAllToggleChanged);
    }

    private void UnbindToggles()
    {
        foreach (SendOrRequestLivesItem item in m_items)
        {
            item.toggle.onValueChanged.RemoveListener(OnItemToggleChanged);
        }
        if (m_selectAllToggle)
        {
            m_selectAllToggle.onValueChanged.RemoveListener(OnSelectAllToggleChanged);
        }
    }

    private void OnItemToggleChanged(bool value)
    {
        // Unbinding stops the select-all change from firing OnSelectAllToggleChanged, which would
        // set every item to the new select-all value and undo a partial selection.
        UnbindToggles();
        m_selectAllToggle.isOn = IsEverythingOn();
        BindToggles();
    }

    private void OnSelectAllToggleChanged(bool value)
    {
        // Unbinding stops each item change from calling OnItemToggleChanged and rewriting the
        // select-all toggle midway through the loop.
        UnbindToggles();
        foreach (SendOrRequestLivesItem item in m_items)
        {
            item.toggle.isOn = value;
        }
        BindToggles();
    }

    /// <summary>
    /// Returns true for an empty list.
    /// </summary>
    private bool IsEverythingOn()
    {
        foreach (SendOrRequestLivesItem item in m_items)
        {
            if (!item.toggle.isOn)
            {
                return false;
            }
        }
        return true;
    }

    private string[] GetAllActiveItemUserIds()
    {
        List<string> allUserIds = new List<string>();
        foreach (SendOrRequestLivesItem item in m_items)
        {
            if (item.toggle.isOn)
            {
                allUserIds.Add(item.userId);
            }
        }
        return allUserIds.ToArray();
    }

    private SendOrRequestLivesItem[] GetAllActiveItems()
    {
        List<SendOrRequestLivesItem> allItems = new List<SendOrRequestLivesItem>();
        foreach (SendOrRequestLivesItem item in m_items)
        {
            if (item.toggle.isOn)
            {
                allItems.Add(item);
            }
        }
        return allItems.ToArray();
    }

    private SendOrRequestLivesItem[] GetAllInactiveItems()
    {
        List<SendOrRequestLivesItem> allItems = new List<SendOrRequestLivesItem>();
        foreach (SendOrRequestLivesItem item in m_items)
        {
            if (!item.toggle.isOn)
            {
                allItems.Add(item);
            }
        }
        return allItems.ToArray();
    }

    private void OnSendClicked()
    {
        StartCoroutine(SendSequenceCoroutine());
    }

    private IEnumerator SendSequenceCoroutine()
    {
        // Input stays blocked for the whole sequence, so toggles and the send button cannot change
        // the selection before SentEvent reads it.
        m_inputBlocker.SetActive(true);

        WaitForSeconds intervalWait = new WaitForSeconds(0.1f);
        SendOrRequestLivesItem[] activeItems = GetAllActiveItems();
        for (int i = 0; i < activeItems.Length; ++i)
        {
            SendOrRequestLivesItem item = activeItems[i];
            item.PlayExitAnimation();
            // There is no wait after the last item, so 3 selected items take 0.2 s of staggering,
            // then 0.3 s and the 0.2 s move, about 0.7 s in total.
            if (i < activeItems.Length - 1)
            {
                yield return intervalWait;
            }
        }
        yield return new WaitForSeconds(0.3f);

        float duration = 0.2f;
        SendOrRequestLivesItem[] inactiveItems = GetAllInactiveItems();
        for (int i = 0; i < inactiveItems.Length; ++i)
        {
            // Unselected items are packed into slots 0, 1, 2 and so on in list order, closing the
            // gaps left by selected ones; the moves run in parallel, and the wait below matches
            // their duration.
            StartCoroutine(MoveToLocalYPosition(inactiveItems[i].transform, GetItemLocalYPosition(i), duration));
        }
        yield return new WaitForSeconds(duration);

        m_inputBlocker.SetActive(false);
        if (SentEvent != null)
        {
            // The selected items are not removed or destroyed here; they stay in m_items until
            // OnOutroEnd.
            SentEvent.Invoke(GetAllActiveItemUserIds());
        }
    }

    private IEnumerator MoveToLocalYPosition(Transform t, float targetY, float duration)
    {
        float elapsedTime = 0.0f;
        float startingY = t.localPosition.y;
        while (elapsedTime < duration)
        {
            // Yields before the first step, so the item starts moving on the next frame; x and z
            // are kept and only y changes.
            yield return null;
            elapsedTime += Time.deltaTime;
            float y = Interpolate.EaseOutCirc(startingY, targetY - startingY, elapsedTime, duration);
            t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
        }
    }
}

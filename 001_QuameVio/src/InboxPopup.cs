/*
 * Shows an inbox of received gifts and gift requests as a list of selectable rows, and reports the
 * rows the player accepts. When the intro starts, it builds one row per sender, gifts first and
 * then requests, asks the gifting service to delete the surplus entries, sizes the viewport and
 * wires up the toggles and the accept button. The outro removes that wiring and destroys the rows.
 * Rows are placed by hand from a slot index, so the same slot formula lays them out at start and
 * closes the gaps after an accept. Toggle handlers detach every listener while they write toggle
 * states, so the select-all toggle and the row toggles cannot set each other off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;

public class InboxPopup : ClosePopup
{
	/// <summary>
	/// Raised at the end of the accept sequence with the gifts and requests whose rows are still
	/// toggled on at that moment.
	/// </summary>
	public event Action<Gift[], GiftRequest[]> AcceptEvent;

	/* Public Properties - Inspector Assigned */
	public IGiftingService GiftingService { get; set; }
	public ISocialService socialService { get; set; }
	public Gift[] gifts { get; set; }
	public GiftRequest[] giftRequests { get; set; }
	
	/* Serialized Private Properties - Inspector Assigned */
	[SerializeField] private Transform m_attachPoint;
	[SerializeField] private GiftRequestInboxPopupItem m_requestMessagePrefab;
	[SerializeField] private GiftInboxPopupItem m_giftMessagePrefab;
	[SerializeField] private Toggle m_selectAllToggle;
	[SerializeField] private Button m_acceptButton;
	[SerializeField] private RectTransform m_viewport;
	[SerializeField] private GameObject m_inputBlocker;
	/// <summary>
	/// Lower bound on the viewport height, so a short list never shrinks the viewport below it.
	/// </summary>
	[SerializeField] private float m_viewportMinHeight = 830;
	/// <summary>
	/// Row height and the gap between rows, in the attach point's local units; both the slot
	/// positions and the viewport height are derived from these two values.
	/// </summary>
	[SerializeField] private float m_itemHeight = 183.3f;
	[SerializeField] private float m_itemInterval = 34;

	/* Private Fields */
	private List<GiftInboxPopupItem> m_giftItems = new List<GiftInboxPopupItem>();
	private List<GiftRequestInboxPopupItem> m_giftRequestItems = new List<GiftRequestInboxPopupItem>();
	/// <summary>
	/// Set for the whole accept sequence so that further clicks during it do nothing.
	/// </summary>
	private bool accepting = false;
	
	protected override void OnIntroStart()
	{
		base.OnIntroStart();

		// Without a social service the method returns here with no rows, the accept button unbound
		// and the input blocker left as it was.
		if(socialService == null)
		{
			Debug.LogWarning("Social Service is null... assumming testing...");
			return;
		}

		List<string> allIds = new List<string>();
		List<string> extraIds = new List<string>();
		// Slot counter shared by both loops, so request rows continue below the last gift row; for
		// example, 2 gifts and 1 request fill slots 0, 1 and 2.
		int index = 0;

		// Gifts and Gift Requests are displayed 1 per user so we need
		// to eliminate any extras that exist from people sending multiple
		// gifts/gift requests
		if(gifts != null)
		{
			// The first entry from each sender gets a row; later entries from the same sender only
			// have their id collected for deletion.
			for(int i = 0; i < gifts.Length; i++)
			{
				Gift gift = gifts[i];

				// Skip if already used
				if(allIds.Contains(gift.senderId))
				{
					extraIds.Add(gift.id);
					continue;
				}

				GiftInboxPopupItem item = Instantiate(m_giftMessagePrefab);
				item.transform.SetParent(m_attachPoint);
				item.transform.localPosition = new Vector3(0 , GetItemLocalYPosition(index), 0);
				// SetParent keeps the world transform by default, so the local scale is reset to
				// one after reparenting.
				item.transform.localScale = Vector3.one;
				index++;

				m_giftItems.Add(item);
				allIds.Add(gift.senderId);

				item.gift = gift;
				item.SetName(socialService.GetName(gift.senderId));
				socialService.GetProfilePicture(
					gift.senderId, 
					(userId, profilePicture) => 
					{ 
						// The picture arrives through a callback that may come after the outro has
						// destroyed the row; Unity's object test is false for a destroyed item, so
						// a late image is dropped.
						if(item) item.SetImage(profilePicture);
					});
			}
		}

		// Called even when nothing was duplicated or gifts is null; the list is empty in that
		// case.
		GiftingService.DeleteGifts(extraIds);

		// Cleared so that requests are deduplicated per sender on their own; a sender who sent
		// both a gift and a request keeps one row of each.
		allIds.Clear();
		extraIds.Clear();

		if(giftRequests != null)
		{
			for(int i = 0; i < giftRequests.Length; i++)
			{
				GiftRequest request = giftRequests[i];

				// Skip if already used
				if(allIds.Contains(request.senderId))
				{
					extraIds.Add(request.id);
					continue;
				}

				GiftRequestInboxPopupItem item = Instantiate(m_requestMessagePrefab, m_attachPoint);
				item.transform.localPosition = new Vector3(0 , GetItemLocalYPosition(index), 0);
				item.transform.localScale = Vector3.one;
				index++;

				m_giftRequestItems.Add(item);
				allIds.Add(request.senderId);

				item.giftRequest = request;
				item.SetName(socialService.GetName(request.senderId));
				socialService.GetProfilePicture(
					request.senderId, 
					(userId, profilePicture) => 
					{ 
						if(item) item.SetImage(profilePicture);
					});
			}
		} 

		GiftingService.DeleteGiftRequests(extraIds);

		allIds.Clear();
		extraIds.Clear();

		// Runs after every row exists, because the height is taken from the viewport's current
		// child count.
		ResizeViewport();
		// Bound only after the rows are created, so every row toggle gets the handler.
		BindToggles();

		m_acceptButton.onClick.AddListener(OnAcceptClicked);

		m_inputBlocker.SetActive(false);
	}

	/// <summary>
	/// The height is the child count times the row height, plus one gap fewer than the child count,
	/// and never less than the minimum. With the defaults, 3 children give 549.9 + 68 = 617.9, so
	/// 830 is used; 5 children give 916.5 + 136 = 1052.5. With no children the gap term is −34 and
	/// the minimum still applies.
	/// </summary>
	private void ResizeViewport()
	{
		// I tried to use the built in layout groups for this
		// but it seemed to break the move in animations

		float itemBuffers = ((m_viewport.transform.childCount-1) * m_itemInterval);
		float items = m_viewport.transform.childCount * m_itemHeight;
		float calculatedHeight = items + itemBuffers;
		float finalHeight = Mathf.Max(m_viewportMinHeight, calculatedHeight);

		m_viewport.sizeDelta = new Vector2(m_viewport.sizeDelta.x, finalHeight);
	}

	/// <summary>
	/// Slots are one row height plus one gap apart, and slot 0 sits half a row below the origin.
	/// With 183.3 and 34, index 0 gives −183.3 + 91.65 = −91.65, and index 1 gives −400.6 + 91.65 =
	/// −308.95, a step of 217.3 per row.
	/// </summary>
	private float GetItemLocalYPosition(int index)
	{
		// I used a pivot based system so that I didn't have to deal with
		// widths being changed by the popup close animations, which would
		// have been not awful, but I would have had to change the editor
		// visuals as well...
		
		float halfHeight = m_itemHeight / 2;
		float final = ((index+1) * m_itemHeight) + (index * m_itemInterval);
		final *= -1;
		final += halfHeight; // Set to top, rather than middle
		return final;
	}

	/// <summary>
	/// Removes the accept listener so the next intro does not register it a second time, then
	/// unbinds the toggles before destroying every row and emptying both lists.
	/// </summary>
	protected override void OnOutroEnd()
	{
		base.OnOutroEnd();

		if(m_acceptButton) m_acceptButton.onClick.RemoveListener(OnAcceptClicked);

		UnbindToggles();
		foreach(InboxPopupItem giftItem in m_giftItems) 	Destroy(giftItem.gameObject);
		foreach(InboxPopupItem requestItem in m_giftRequestItems) 	Destroy(requestItem.gameObject);
		m_giftItems.Clear();
		m_giftRequestItems.Clear();
	}

	/// <summary>
	/// Must stay paired with UnbindToggles, because a UnityEvent accepts the same listener more
	/// than once and each extra bind would run the handler again.
	/// </summary>
	private void BindToggles()
	{
		foreach(InboxPopupItem giftItem in m_giftItems)
		{
			giftItem.toggle.onValueChanged.AddListener(OnItemToggleChanged);
		}

		foreach(InboxPopupItem requestItem in m_giftRequestItems) 
		{
			requestItem.toggle.onValueChanged.AddListener(OnItemToggleChanged);
		}

		if(m_selectAllToggle) m_selectAllToggle.onValueChanged.AddListener(OnSelectAllToggleChanged);
	}

	private void UnbindToggles()
	{
		foreach(InboxPopupItem giftItem in m_giftItems)
		{
			giftItem.toggle.onValueChanged.RemoveListener(OnItemToggleChanged);
		}

		foreach(InboxPopupItem requestItem in m_giftRequestItems) 
		{
			requestItem.toggle.onValueChanged.RemoveListener(OnItemToggleChanged);
		}

		if(m_selectAllToggle) m_selectAllToggle.onValueChanged.RemoveListener(OnSelectAllToggleChanged);
	}

	/// <summary>
	/// The select-all toggle is written with every listener detached; otherwise its change would
	/// run OnSelectAllToggleChanged and force every row to the new value. For example, unticking
	/// one row of three turns select-all off and leaves the other two ticked.
	/// </summary>
	private void OnItemToggleChanged(bool value)
	{
		UnbindToggles();
		m_selectAllToggle.isOn = IsEverythingOn();
		BindToggles();
	}

	/// <summary>
	/// Row toggles are written with listeners detached so that each write does not call back into
	/// OnItemToggleChanged and rewrite the select-all toggle partway through the loop.
	/// </summary>
	private void OnSelectAllToggleChanged(bool value)
	{
		UnbindToggles();

		foreach(InboxPopupItem giftItem in m_giftItems)
		{
			giftItem.toggle.isOn = value;
		}

		foreach(InboxPopupItem requestItem in m_giftRequestItems) 
		{
			requestItem.toggle.isOn = value;
		}

		BindToggles();
	}

	/// <summary>
	/// With no rows at all, both loops are skipped and the result is true.
	/// </summary>
	private bool IsEverythingOn()
	{
		// Return false if any of the toggles is off
		foreach(InboxPopupItem giftItem in m_giftItems)
		{
			if(giftItem.toggle.isOn == false)
			{
				return false;
			}
		}

		foreach(InboxPopupItem requestItem in m_giftRequestItems) 
		{
			if(requestItem.toggle.isOn == false)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Collects the gift of each ticked gift row, in row order; GetAllActiveGiftRequests does the
	/// same for request rows.
	/// </summary>
	private Gift[] GetAllActiveGifts()
	{
		List<Gift> gifts = new List<Gift>();

		foreach(GiftInboxPopupItem giftItem in m_giftItems)
		{
			if(giftItem.toggle.isOn)
			{
				gifts.Add(giftItem.gift);
			}
		}

		return gifts.ToArray();
	}

	private GiftRequest[] GetAllActiveGiftRequests()
	{
		List<GiftRequest> giftRequests = new List<GiftRequest>();

		foreach(GiftRequestInboxPopupItem giftRequestItem in m_giftRequestItems)
		{
			if(giftRequestItem.toggle.isOn)
			{
				giftRequests.Add(giftRequestItem.giftRequest);
			}
		}

		return giftRequests.ToArray();
	}

	/// <summary>
	/// Ticked rows, gift rows first and then request rows, which is the order their exit animations
	/// play in.
	/// </summary>
	private InboxPopupItem[] GetAllActiveItems()
	{
		List<InboxPopupItem> items = new List<InboxPopupItem>();

		foreach(GiftInboxPopupItem giftItem in m_giftItems)
		{
			if(giftItem.toggle.isOn)
			{
				items.Add(giftItem);
			}
		}

		foreach(GiftRequestInboxPopupItem giftRequestItem in m_giftRequestItems)
		{
			if(giftRequestItem.toggle.isOn)
			{
				items.Add(giftRequestItem);
			}
		}

		return items.ToArray();
	}

	/// <summary>
	/// Unticked rows in the same gifts-then-requests order; each row's position in this array
	/// becomes its new slot.
	/// </summary>
	private InboxPopupItem[] GetAllInactiveItems()
	{
		List<InboxPopupItem> items = new List<InboxPopupItem>();

		foreach(GiftInboxPopupItem giftItem in m_giftItems)
		{
			if(giftItem.toggle.isOn == false)
			{
				items.Add(giftItem);
			}
		}

		foreach(GiftRequestInboxPopupItem giftRequestItem in m_giftRequestItems)
		{
			if(giftRequestItem.toggle.isOn == false)
			{
				items.Add(giftRequestItem);
			}
		}

		return items.ToArray();
	}

	/// <summary>
	/// Every click starts a coroutine, but while a sequence is running the accepting flag makes
	/// each later one end at once.
	/// </summary>
	private void OnAcceptClicked()
	{
		StartCoroutine(AcceptSequenceCoroutine());
	}

	private IEnumerator AcceptSequenceCoroutine()
	{
		if(accepting == false)
		{
			accepting = true;

			// The blocker stops input for the whole sequence and is cleared just before
			// AcceptEvent fires.
			m_inputBlocker.SetActive(true);
			WaitForSeconds intervalWait = new WaitForSeconds (0.1f);

			InboxPopupItem[] activeItems = GetAllActiveItems();
			// Exit animations start 0.1 s apart, with no wait after the last one. For example, 3
			// ticked rows take 0.2 s; with the 0.3 s pause and the 0.2 s move, that is 0.7 s
			// before the event.
			for(int i = 0; i < activeItems.Length; i++)
			{
				InboxPopupItem item = activeItems[i];
				item.PlayExitAnimation();

				if(i < activeItems.Length - 1)
				{
					yield return intervalWait;
				}
			}

			yield return new WaitForSeconds(.3f); // Leave some time for all exit animations to finish

			// Animate what is left up now
			float duration = .2f;
			InboxPopupItem[] inactiveItems = GetAllInactiveItems();
			// The remaining rows move to slots 0, 1, 2 and on, in order, closing the gaps. For
			// example, out of four rows, ticking rows 0 and 2 moves row 1 to slot 0 and row 3 to
			// slot 1. The moves run in parallel, and the wait that follows matches their duration.
			for(int i = 0; i < inactiveItems.Length; i++)
			{
				StartCoroutine(MoveToLocalYPosition(
					inactiveItems[i].transform, 
					GetItemLocalYPosition(i), 
					duration));
			}

			yield return new WaitForSeconds(duration);
			m_inputBlocker.SetActive(false);

			if(AcceptEvent != null)
			{
				// The selections are read after the animations, from the toggle states at that
				// moment; the accepted rows stay in both lists.
				AcceptEvent(GetAllActiveGifts(), GetAllActiveGiftRequests());
			}
			accepting = false;
		}
	}

	/// <summary>
	/// Eases t's local y from its current value toward targetY over duration seconds of scaled
	/// time, keeping x and z; the first step comes one frame after the call.
	/// </summary>
	private IEnumerator MoveToLocalYPosition(Transform t, float targetY, float duration)
	{
		float elapsedTime = 0;
		float startingY = t.localPosition.y;

		while(elapsedTime < duration)
		{
			yield return null;
			elapsedTime += Time.deltaTime;
			float y = Interpolate.EaseOutCirc(startingY, targetY - startingY, elapsedTime, duration);
			t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
		}
	}
}

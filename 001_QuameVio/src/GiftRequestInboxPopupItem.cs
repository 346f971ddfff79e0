/*
 * Inbox entry that carries a GiftRequest.
 */
using UnityEngine;

public class GiftRequestInboxPopupItem : InboxPopupItem {

    public GiftRequest giftRequest { get; set; }

    public GiftRequestInboxPopupItem() { }

}

/*
 * Inbox entry that carries a Gift.
 */
using UnityEngine;

public class GiftInboxPopupItem : InboxPopupItem {

    public Gift gift { get; set; }

    public GiftInboxPopupItem() { }


}

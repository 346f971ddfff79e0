/// <summary>
/// A gift request record. ToString leaves out data, so logs never show the payload.
/// </summary>
public struct GiftRequest
{
    /// <summary>
    /// The trailing "///" notes belong to each property. recipientId is a single string.
    /// </summary>
    public string id { get; set; }        /// The ID of the Request.
    public string senderId { get; set; }  /// The sender of the request.
    public string recipientId { get; set; } /// The Array recipient of the request.
    public int itemType { get; set; }    /// the type of item to send.
    public string message { get; set; }   /// The message send with the request.
    public string data { get; set; }      /// The data sent with the request.

    override public string ToString()
    {
        return "(" +
            "ID:" + id +
            ", SenderID:" + senderId +
            ", recipientId:" + recipientId  +
            ", itemType:" + itemType +
            ", message:" + message +
            ")";
    }
}

/// <summary>
/// Gift has the same fields and ToString as GiftRequest.
/// </summary>
public struct Gift
{
	public string id { get; set; }        /// The ID of the Request.
	public string senderId { get; set; }  /// The sender of the request.
	public string recipientId { get; set; } /// The Array recipient of the request.
	public int itemType { get; set; }    /// the type of item to send.
	public string message { get; set; }   /// The message send with the request.
	public string data { get; set; }      /// The data sent with the request.

	override public string ToString()
	{
		return "(" +
			"ID:" + id +
			", SenderID:" + senderId +
			", recipientId:" + recipientId  +
			", itemType:" + itemType +
			", message:" + message +
			")";
	}
}

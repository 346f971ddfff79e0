namespace Sony
{
  /// <summary>
  /// Purchase locations, sent as the "location" of store analytics events.
  /// </summary>
  public static class PurchaseType
  {
    public const string MAP = "map";
    public const string GAME = "game";
  }
}

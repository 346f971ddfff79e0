using SwrveUnity.Messaging;

namespace Sony
{
  /// <summary>
  /// A custom button in an in-app message carries a deeplink as its action.
  /// </summary>
  public class SwrveButtonListener : ISwrveCustomButtonListener
  {
    public void OnAction(string customAction)
    {
      SonyLog.Log(this, "In-app message button action: " + customAction);
      if (string.IsNullOrEmpty(customAction)) { return; }
      Deeplinks.Process(customAction);
    }
  }
}

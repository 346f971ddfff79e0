using SwrveUnity.Messaging;

namespace Sony
{
  /// <summary>
  /// Tells IAM when an in-app message is on screen and when it has gone.
  /// </summary>
  public class SwrveMessageListener : ISwrveMessageListener
  {
    public void OnShow(SwrveMessageFormat format)
    {
      SonyLog.Log(this, "In-app message shown: " + (format == null ? "unknown" : format.Name));
      IAM.InAppMessageStatus = IAMState.DISPLAYED;
    }

    public void OnShowing(SwrveMessageFormat format)
    {
      IAM.InAppMessageStatus = IAMState.DISPLAYED;
    }

    public void OnDismiss(SwrveMessageFormat format)
    {
      SonyLog.Log(this, "In-app message dismissed: " + (format == null ? "unknown" : format.Name));
      IAM.Dismiss();
    }
  }
}

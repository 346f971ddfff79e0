// Stand-in for SwrveUnity.Messaging campaigns, messages, buttons and listener interfaces (Swrve SDK for Unity): campaigns exist only as SwrveSDK reads them from its campaigns file; none come from a server.
using System.Collections.Generic;

namespace SwrveUnity.Messaging
{
    public class SwrveBaseMessage
    {
        public int Id;
        public SwrveBaseCampaign Campaign;
    }

    public class SwrveMessage : SwrveBaseMessage
    {
        public string Name;
        public string Text;
        public List<SwrveButton> Buttons = new List<SwrveButton>();
    }

    /// <summary>
    /// This stub has only Dismiss and Custom, while the Swrve SDK's enum also has Install, for
    /// buttons that open a store page.
    /// </summary>
    public enum SwrveActionType { Dismiss, Custom }

    public class SwrveButton
    {
        public string Name;
        public SwrveActionType ActionType;
        public string Action;
    }

    public class SwrveMessageFormat
    {
        public string Name;
        public SwrveMessage Message;
    }

    public class SwrveBaseCampaign
    {
        public int Id;
        public string Subject = "";
        public bool MessageCenter;
        public List<string> Triggers = new List<string>();
        public SwrveMessage Message;
    }

    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);
        void OnShowing(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }

    public interface ISwrveCustomButtonListener
    {
        void OnAction(string customAction);
    }
}

namespace SwrveUnity
{
    public interface ISwrvePushNotificationListener
    {
        void OnNotificationReceived(Dictionary<string, object> notificationJson);
        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }
}

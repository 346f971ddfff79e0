// Stand-in for Area730.Notifications (Area730 Android local notifications): scheduled notifications are kept in memory and logged, nothing reaches the device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
    public class Notification
    {
        public int ID { get; internal set; }
        public string Title { get; internal set; }
        public string Body { get; internal set; }
        public string SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public TimeSpan Delay { get; internal set; }
        public DateTimeOffset FireTime { get; internal set; }
    }

    public class NotificationBuilder
    {
        readonly Notification m_notification;

        public NotificationBuilder(int id, string title, string body)
        {
            m_notification = new Notification { ID = id, Title = title, Body = body };
        }

        public NotificationBuilder setDelay(TimeSpan delay) { m_notification.Delay = delay; return this; }
        public NotificationBuilder setSmallIcon(string smallIcon) { m_notification.SmallIcon = smallIcon; return this; }
        public NotificationBuilder setAutoCancel(bool autoCancel) { m_notification.AutoCancel = autoCancel; return this; }
        public NotificationBuilder setId(int id) { m_notification.ID = id; return this; }

        public Notification build()
        {
            return new Notification
            {
                ID = m_notification.ID, Title = m_notification.Title, Body = m_notification.Body, SmallIcon = m_notification.SmallIcon,
                AutoCancel = m_notification.AutoCancel, Delay = m_notification.Delay,
            };
        }
    }

    public static class AndroidNotifications
    {
        static readonly List<Notification> s_scheduled = new List<Notification>();

        // What is scheduled now, in the order it was scheduled.
        public static IList<Notification> scheduledNotifications => s_scheduled.AsReadOnly();

        // A notification with the same id replaces the earlier one, as on Android.
        public static void scheduleNotification(Notification notification)
        {
            s_scheduled.RemoveAll(n => n.ID == notification.ID);
            // Nothing happens when FireTime passes: the entry stays in the list until it is
            // cancelled or replaced by the same id. The Area730 plugin instead posts an Android
            // notification once the delay has run out.
            notification.FireTime = DateTimeOffset.UtcNow + notification.Delay;
            s_scheduled.Add(notification);
            Debug.Log("[Notifications] scheduled #" + notification.ID + " at " + notification.FireTime.ToString("u") + ": " + notification.Body);
        }

        public static void cancelNotification(int id)
        {
            if (s_scheduled.RemoveAll(n => n.ID == id) > 0) Debug.Log("[Notifications] cancelled #" + id);
        }

        public static void cancelAll()
        {
            s_scheduled.Clear();
            Debug.Log("[Notifications] cancelled all");
        }
    }
}

/*
 * Holds the settings for one scheduled notification: an id, a delay, text fields, a small icon
 * choice with its tint, a large icon name, and sound, vibration and light flags. All three flags
 * default to on.
 */
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int             Id;
        public TimeSpan        Delay;

        public String          Title;
        public String          Message;
        public String          Ticker;

        public NotificationIcon SmallIcon;
        public Color           SmallIconColor;
        public String          LargeIcon;

        public bool            Sound = true;
        public bool            Vibrate = true;
        public bool            Light = true;
    }
}

using Android.App;

namespace Services
{
    /// <summary>
    /// How the app's notifications are posted: their channel and small icon.
    /// </summary>
    public class AndroidNotificationStyle
    {
        private static AndroidNotificationStyle _default;

        public AndroidNotificationStyle(string channelId, string channelName, int smallIcon)
        {
            ChannelId = channelId;
            ChannelName = channelName;
            SmallIcon = smallIcon;
        }

        public string ChannelId { get; }
        public string ChannelName { get; }
        public int SmallIcon { get; }

        public static void SetupDefaultStyle()
        {
            _default = new AndroidNotificationStyle("default", "Notifications", Application.Context.ApplicationInfo.Icon);
        }

        /// <summary>
        /// The messaging service can run in a process where the app's start-up never did, so the
        /// default style is set up here when it is missing.
        /// </summary>
        public static AndroidNotificationStyle GetDefaultStyle()
        {
            if (_default == null)
            {
                SetupDefaultStyle();
            }
            return _default;
        }
    }
}

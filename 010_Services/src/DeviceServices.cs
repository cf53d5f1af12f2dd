namespace Services
{
    // Services the start-up hands to the services container for the pages. No page asks them for
    // anything yet, so each is only its constructor.

    /// <summary>
    /// Runtime permissions.
    /// </summary>
    public class PermissionService
    {
        public PermissionService(AndroidAppLifecycleService lifecycleService)
        {
        }
    }

    /// <summary>
    /// The clipboard.
    /// </summary>
    public class CopyPasteService
    {
        public CopyPasteService(AndroidAppLifecycleService lifecycleService)
        {
        }
    }

    /// <summary>
    /// Keeps the screen on while a page needs it.
    /// </summary>
    public class ScreenOnService
    {
        public ScreenOnService(AndroidAppLifecycleService lifecycleService)
        {
        }
    }

    /// <summary>
    /// Plays the app's sounds, read from its embedded resources.
    /// </summary>
    public class SoundService
    {
        public SoundService(AndroidAppLifecycleService lifecycleService, EmbeddedResourceService embeddedResourceService)
        {
        }
    }

    /// <summary>
    /// Actions handed to the phone's system.
    /// </summary>
    public class SystemActionsService
    {
        public SystemActionsService(AndroidAppLifecycleService lifecycleService)
        {
        }
    }

    /// <summary>
    /// Haptic feedback.
    /// </summary>
    public class VibrateService
    {
        public VibrateService(AndroidAppLifecycleService lifecycleService)
        {
        }
    }
}

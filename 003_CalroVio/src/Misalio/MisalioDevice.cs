namespace Misalio
{
    /// <summary>
    /// The store family the app runs on, set once at start; pages hide what that store lacks.
    /// </summary>
    public static class MisalioDevice
    {
        public enum PlatformId
        {
            Android,
            Amazon
        }

        public static PlatformId RuntimePlatform { get; private set; }

        public static void Init(PlatformId id)
        {
            RuntimePlatform = id;
        }
    }
}

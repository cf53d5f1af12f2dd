// Stand-in for the .NET for Android resource designer assembly (_Microsoft.Android.Resource.Designer).
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }

    /// <summary>The resource ids the app reads.</summary>
    public class ResourceConstant
    {
        public class Style
        {
            public const int AppTheme = 0x7F0F0000;
        }
    }
}

namespace Camera2View.DroidLib
{
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
    {
    }
}

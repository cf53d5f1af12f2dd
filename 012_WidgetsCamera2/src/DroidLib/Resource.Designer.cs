namespace Widgets.Camera2.DroidLib {
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
        public Resource() {
        }
    }
}

/*
 * Exposes the generated Android resource designer class under this library's namespace.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Widgets.Browser.DroidLib
{
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
    {
    }
}

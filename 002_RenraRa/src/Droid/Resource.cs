/*
 * Exposes the generated Android resource constants under the app's namespace.
 */
using _Microsoft.Android.Resource.Designer;

namespace RenraRa.Droid
{
    public class Resource : ResourceConstant
    {
    }
}

namespace GooglePlayServices.Droid
{
	/// <summary>
	/// Partial-free subclass of the generated designer resource class, exposing its resource ids
	/// under this namespace.
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
		public Resource ()
		{
		}
	}
}

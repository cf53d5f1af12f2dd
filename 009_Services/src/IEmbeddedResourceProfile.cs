using System.Collections.Generic;
using System.Reflection;

namespace Services
{
    /// <summary>
    /// A set of assemblies whose embedded resources (images, fonts, sounds) the app reads.
    /// </summary>
    public interface IEmbeddedResourceProfile
    {
        IReadOnlyList<Assembly> Assemblies { get; }
    }
}

/*
 * Lists the assemblies whose embedded resources the app's resource service reads.
 */
using Services;
using System.Collections.Generic;
using System.Reflection;

namespace RenraRa.Droid
{
    internal class AppEmbeddedResourceProfile : IEmbeddedResourceProfile
    {
        public IReadOnlyList<Assembly> Assemblies => new Assembly[] {
            typeof(MisalioResourceAssemblyType).Assembly,
        };
    }
}

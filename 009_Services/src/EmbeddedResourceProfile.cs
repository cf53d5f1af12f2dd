/*
 * Supplies a set of assemblies whose embedded resources EmbeddedResourceService searches.
 */
namespace Services;

using System.Collections.Generic;
using System.Reflection;

public class EmbeddedResourceProfile : IEmbeddedResourceProfile
{
  public IReadOnlyList<Assembly> Assemblies { get; }

  public EmbeddedResourceProfile(params Assembly[] assemblies)
  {
    Assemblies = assemblies;
  }
}

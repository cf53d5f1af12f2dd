/*
 * Finds embedded resources by name across the assemblies of all profiles and returns them as a
 * stream or a byte array. GetInfo takes the first resource whose full name ends with the requested
 * name, scanning profiles in order. Hits are cached per requested name, while misses are not
 * cached and rescan every time.
 */
namespace Services;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System;

public class EmbeddedResourceService

{
  public EmbeddedResourceService(IEnumerable<IEmbeddedResourceProfile> profiles)
  {
    _assemblies = profiles.SelectMany(it => it.Assemblies).ToArray();
  }

  public Stream? GetStream(string name)
  {
    var (resourceName, assembly) = GetInfo(name);
    return assembly?.GetManifestResourceStream(resourceName!);
  }

  public byte[]? GetBytes(string name)
  {

    using var stream = GetStream(name);
    if (stream == null)
      return null;

    using var reader = new BinaryReader(stream);
    // Reads the whole stream in one call, which needs a seekable stream whose Length fits in an
    // int.
    return reader.ReadBytes((int)stream.Length);
  }

  private (string?, Assembly?) GetInfo(string name)
  {
    if (_infoCache.TryGetValue(name, out var info))
      return info;

    foreach (var assembly in _assemblies)
    {
      var names = assembly.GetManifestResourceNames();
      foreach (var it in names)
      {
        // A case-insensitive suffix test, so "logo.png" matches "App.Assets.Logo.png" and also
        // "App.biglogo.png".
        if (!it.EndsWith(name, StringComparison.OrdinalIgnoreCase))
          continue;

        info = (it, assembly);
        _infoCache[name] = info;
        return info;
      }
    }
    return (null, null);
  }

  private readonly Assembly[] _assemblies;

  private readonly Dictionary<string, (string?, Assembly?)> _infoCache = [];

}

/*
 * Lazily creates a 32-character hex id from a new GUID and returns that same id until Clear.
 */
using System;

namespace Misalio;

public class FreezeIdFeature
{
    private string _freezeId;

    public virtual string GetId()
    {
        if (_freezeId == null)
        {
            _freezeId = Guid.NewGuid().ToString().Replace("-", "");
        }

        return _freezeId;
    }

    public void Clear()
    {
        _freezeId = null;
    }
}

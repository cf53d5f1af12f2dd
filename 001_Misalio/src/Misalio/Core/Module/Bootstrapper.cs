/*
 * Registers BookInfoService in the app scope as IBookInfoService, building it from the scope's API
 * service and storage.
 */
using Misalio.Core.Services;
using Services;

namespace Misalio.Core.Module;

public class Bootstrapper
{
    public void Register(AppScope scope)
    {
        scope
            .RegisterCtor(c => new BookInfoService(
                c.Get<Interfaces.IMisalioApiService>(),
                c.Get<global::Services.IStorage>()
            )).AsInterface<IBookInfoService>();
    }
}

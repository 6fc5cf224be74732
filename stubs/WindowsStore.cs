// Stand-in for the Windows Store (Windows.Services.Store), which these machines lack. The pending
// package updates are the names in STORE_UPDATES (comma-separated); none when it is unset or empty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    public class StorePackageUpdate
    {
        public string Package { get; set; }
    }

    public class StoreContext
    {
        public static StoreContext GetDefault()
        {
            return new StoreContext();
        }

        public Task<IReadOnlyList<StorePackageUpdate>> GetAppAndOptionalStorePackageUpdatesAsync()
        {
            var names = (Environment.GetEnvironmentVariable("STORE_UPDATES") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            IReadOnlyList<StorePackageUpdate> updates = names.Select(name => new StorePackageUpdate { Package = name }).ToList();
            return Task.FromResult(updates);
        }

        public StoreInstallRequest TrySilentDownloadAndInstallStorePackageUpdatesAsync(IReadOnlyList<StorePackageUpdate> updates)
        {
            return new StoreInstallRequest { Updates = updates };
        }
    }

    // The silent install request installs nothing: once the caller waits for it, it prints each
    // package it stands in for installing, and completes.
    public class StoreInstallRequest
    {
        public IReadOnlyList<StorePackageUpdate> Updates { get; set; }

        public Task AsTask()
        {
            foreach (var update in Updates)
            {
                Console.WriteLine("Store installed " + update.Package);
            }
            return Task.CompletedTask;
        }
    }
}

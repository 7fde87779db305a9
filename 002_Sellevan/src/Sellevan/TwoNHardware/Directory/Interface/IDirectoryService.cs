/*
 * Directory contract: create a batch of user entries, update or delete one, or query. Every call
 * returns an IResponse, and force defaults to false.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using System.Collections.Generic;

namespace Sellevan.TwoNHardware.Directory.Interface
{
    public interface IDirectoryService : IService
    {
        IResponse Create(IEnumerable<UserDirectoryEntry> entries, bool force = false);

        IResponse Update(UserDirectoryEntry entry, bool force = false);

        IResponse Delete(UserDirectoryEntry entry, bool force = false);

        IResponse Query();
    }
}

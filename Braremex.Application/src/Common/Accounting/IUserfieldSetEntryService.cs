using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of UserfieldSetEntryService: service for entries in a userfield set; every write is
    /// saved through the parent set, not the entry alone.
    /// </summary>
    public interface IUserfieldSetEntryService : IBusinessObjectServiceBase
    {
        List<UserfieldSetEntry> LoadAllForSet(string setName);
        List<UserfieldSetEntry> LoadAllForSet(int id);
        void Delete(int setId, int userfieldId);
        Task<UserfieldSetEntry> Add(UserfieldSetEntry userfieldSetEntry);
        Task<UserfieldSetEntry> Update(UserfieldSetEntry userfieldSetEntry);
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of UserfieldSetService: wraps the accounting business object for userfield sets: reads
    /// go through the data context, writes and checks go through the business object.
    /// </summary>
    public interface IUserfieldSetService : IBusinessObjectServiceBase
    {
        UserfieldSet Load(string code);
        UserfieldSet Load(int id);
        void Delete(int id);
        UserfieldSet LoadGlobalSet();
        bool IsAccountingGlobalUserfieldSet(int id);
        bool IsAnyGlobalUserfieldSet(int id);
        bool DoesUserfieldSetExist(int id);
        bool DoesUserfieldSetExist(string setName);
        IsInUse IsUserfieldSetInUse(int id);
        IsInUse IsUserfieldSetInUse(string setName);
        UserfieldSetMembership IsUserfieldInSet(int id);
        List<UserfieldSetEntry> DetailAnalysisFieldsForNominal(string nominalCode);
        List<UserfieldSet> LoadAll();
        List<UserfieldSet> LoadAll(LoadOptions options);
        Task<UserfieldSet> Add(UserfieldSet userfieldSet);
        Task<UserfieldSet> Update(UserfieldSet userfieldSet);
        Task<ValidationResult> Validate(UserfieldSet userfieldSet);
    }
}

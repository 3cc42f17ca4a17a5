/*
 * Picks the stock item's highest-rate nominal split with one query and turns its ids and codes
 * into nominal and account headers, reading each title with a further query by id.
 */
using System.Linq;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Headers;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The default nominal and account of a stock item: its nominal split with the highest rate in
    /// the company, or none when the item has no split.
    /// </summary>
    internal static class StockItemNominalAccounts
    {
        public static StockItemNominalAccount DefaultFor(IStandardDataContext dataContext, string companyCode, string stockTypeCode, string stockItemCode)
        {
            // The filter needs all three codes, so the same item code under another stock type or
            // company is not matched.
            var split = dataContext.StockNominalSplits.AsQueryable()
                .Where(s => s.CompanyCode == companyCode && s.StockTypeCode == stockTypeCode && s.StockItemCode == stockItemCode)
                .OrderByDescending(s => s.Rate)
                .FirstOrDefault();

            if (split == null)
                return null;

            // The account is null when the split's account code is blank; either title is null
            // when no row has the split's id.
            return new StockItemNominalAccount
            {
                Nominal = new NominalHeader
                {
                    Id = split.NominalId,
                    Code = split.NominalCode,
                    Title = dataContext.Nominals.AsQueryable().Where(n => n.Id == split.NominalId).Select(n => n.Title).FirstOrDefault()
                },
                Account = string.IsNullOrWhiteSpace(split.AccountCode) ? null : new AccountHeader
                {
                    Id = split.AccountId,
                    LedgerCode = split.LedgerCode,
                    Code = split.AccountCode,
                    Title = dataContext.CoreAccounts.AsQueryable().Where(a => a.Id == split.AccountId).Select(a => a.Title).FirstOrDefault()
                }
            };
        }
    }
}

/*
 * Lists sales commitments by account code, with an overload that also takes a nominal code; the
 * service is disposable, so callers release it after use.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of SalesCommitmentService.
    /// </summary>
    public interface ISalesCommitmentService : IDisposable
    {
        List<Commitment> CommitmentsForNominalAccount(string nominalCode, string accountCode);
        List<Commitment> CommitmentsForAccount(string accountCode);
    }
}

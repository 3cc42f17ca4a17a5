using System;
using System.Collections.Generic;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of PurchasingCommitmentService: provides a service for managing purchasing commitments.
    /// </summary>
    public interface IPurchasingCommitmentService : IDisposable
    {
        List<Commitment> CommitmentsForNominalAccount(string nominalCode, string accountCode);
        List<Commitment> CommitmentsForAccount(string accountCode);
        void RebuildCommitments();
    }
}

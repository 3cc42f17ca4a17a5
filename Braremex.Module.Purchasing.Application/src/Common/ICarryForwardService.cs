/*
 * Declares one disposable service that derives carry-forward details from a list of purchasing
 * detail lines.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface ICarryForwardService : IDisposable
    {
        CarryForwardDetails CalculateCarryForwardDetails(List<PurchasingDetailLine> detailLines);
    }
}

/*
 * Stores purchasing events through the data context and reads them back for a purchasing document
 * or for one of its detail lines. Add checks the required fields first, then saves on a worker
 * thread. The read methods join event rows to the restricted document or detail-line sets on
 * document type and number, so only events belonging to rows those sets return come back. Events
 * with a detail reference number of zero belong to the document header rather than to a line.
 */
namespace Braremex.Application.Services
{
    using Common;
    using Common.Accounting;
    using Data.Common;
    using Domain.Accounting;
    using Domain.Exceptions;
    using Braremex.Common;
    using MELRETIXNetObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;

    public class PurchasingEventService : DataItemSecurityBaseService<PurchasingEvent, PSFCI_Document.FieldIndices, PSFBO_Documents>, IPurchasingEventService
    {
        public PurchasingEventService(IPSFSession melretixNetSession, PSFBO_Documents businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {

        }

        protected override Log Log
        {
            get { return Log.CreateFor<PurchasingEventService>(); }
        }

        // We could use MELRETIX for our event log, however, because the number of events are high I have decided to write directly to the database.
        public async Task<PurchasingEvent> Add(PurchasingEvent purchasingEvent)
        {
            // Validation runs before anything is added to the context, so an event with a blank
            // DocumentType, Type or UserId is never staged for saving.
            if (purchasingEvent == null)
            {
                throw new ArgumentNullException("purchasingEvent");
            }
            if (string.IsNullOrWhiteSpace(purchasingEvent.DocumentType))
            {
                throw new EmptyArgumentException("DocumentType");
            }
            if (string.IsNullOrWhiteSpace(purchasingEvent.Type))
            {
                throw new EmptyArgumentException("Type");
            }
            if (string.IsNullOrWhiteSpace(purchasingEvent.UserId))
            {
                throw new EmptyArgumentException("UserId");
            }

            // SaveChanges is synchronous, so it runs inside Task.Run to give callers an awaitable
            // result; the saved instance itself is returned.
            return await Task.Run(() =>
            {
                DataContext.PurchasingEvents.Add(purchasingEvent);

                try
                {
                  DataContext.SaveChanges();
                  return purchasingEvent;
                }
                catch (Exception ex)
                {
                  // Any save failure is rethrown as a FrameworkException with the original
                  // exception kept as the inner exception.
                  throw new FrameworkException("Failed to add purchasing event.", ex);
                }
            });
        }

		public List<PurchasingEvent> LoadAllForDocument(int documentId)
		{
		  var query =
		    from purchasingEvent in DataContext.PurchasingEvents.AsNoTracking()
		    join document in RestrictedPurchasingDocuments() on new { purchasingEvent.DocumentType, purchasingEvent.DocumentNumber } equals new { DocumentType = document.Type, DocumentNumber = document.Number.Value }
		    where document.Id == documentId && purchasingEvent.DetailReferenceNumber == 0
		    select purchasingEvent;

		  // Events come back oldest first; an unknown or restricted document id yields an empty
		  // list.
		  return query.OrderBy(x => x.Date).ToList();
		}

		public List<PurchasingEvent> LoadAllForDetail(int detailId)
		{
		  var query =
	      from purchasingEvent in DataContext.PurchasingEvents.AsNoTracking()
	      join detail in RestrictedPurchasingDetailLines() on new { purchasingEvent.DocumentType, purchasingEvent.DocumentNumber } equals new { detail.DocumentType, detail.DocumentNumber }
	      where detail.Id == detailId && purchasingEvent.DetailReferenceNumber == detail.ReferenceNumber
	      select purchasingEvent;

		  return query.OrderBy(x => x.Date).ToList();
		}

    public String LoadUserForDocument(int documentId)
    {
      var query =
        from purchasingEvent in DataContext.PurchasingEvents.AsNoTracking()
        join document in RestrictedPurchasingDocuments() on new { purchasingEvent.DocumentType, purchasingEvent.DocumentNumber } equals new { DocumentType = document.Type, DocumentNumber = document.Number.Value }
        where document.Id == documentId && purchasingEvent.DetailReferenceNumber == 0 && purchasingEvent.Type == "ADD"
        select purchasingEvent;

      // Returns null when there is no matching event or the document is restricted;
      // SingleOrDefault throws if more than one header "ADD" event exists.
      return query.SingleOrDefault()?.UserId;
    }
    }
}

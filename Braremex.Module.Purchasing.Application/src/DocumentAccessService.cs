/*
 * Decides which purchasing document types the session's user group may create or amend, and finds
 * which detail lines of a document are referenced by detail links. AvailableDocumentTypes joins
 * status roles to document roles, folds the rows into one DocumentAccess per type, then checks
 * invoice creation against the purchasing module settings and the accounting document type
 * headers. Dispose releases the settings service, document type service and data context given to
 * the constructor, so the instance owns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using DocumentStatusRole = Braremex.Domain.Accounting.DocumentStatusRole;
using DocumentRole = Braremex.Domain.Accounting.DocumentRole;

namespace Braremex.Module.Purchasing.Application
{
    public class DocumentAccessService : IDocumentAccessService, IDisposable
    {
        private readonly Session _session;
        private readonly IModuleSettingService _settingsService;
        private readonly IAccountingDocumentTypeService _accountingDocumentTypeService;
        private readonly IStandardDataContext _standardDataContext;

        public DocumentAccessService(Session session,
            IStandardDataContext context,
            IModuleSettingService settingsService,
            IAccountingDocumentTypeService accountingDocumentTypeService)
        {
            _session = session ?? throw new ArgumentNullException("session");
            _settingsService = settingsService ?? throw new ArgumentNullException("settingsService");
            _accountingDocumentTypeService = accountingDocumentTypeService ?? throw new ArgumentNullException("accountingDocumentTypeService");
            _standardDataContext = context ?? throw new ArgumentNullException("context");
        }

        /// <summary>
        /// Only rows for the session's user group are kept, and only where ViewDocument is V or A
        /// or AllowAllocation is Y. The join on both document type and user group pairs each status
        /// role with the creation rule for the same type and group.
        /// </summary>
        public List<DocumentAccess> AvailableDocumentTypes()
        {
            var usergroup = _session.UserGroup;

            var results = _standardDataContext.DocumentStatusRoles.AsQueryable().
                Join(_standardDataContext.DocumentRoles,
                    dus => new { doctype = dus.DocumentType, usergroup = dus.UserGroup },
                    mpd => new { doctype = mpd.DocumentType, usergroup = mpd.UserGroup },
                    (dus, mpd) => new { dus, mpd })
                .Where(h => h.dus.UserGroup == usergroup && (new List<string>() { "V", "A" }.Contains(h.dus.ViewDocument) || h.dus.AllowAllocation == "Y"))
                .Select(h => new
                {
                    DocType = h.dus.DocumentType,
                    PopStatus = h.dus.OrderProcessingStatus,
                    AllowedToCreate = h.mpd.AllowedToCreate,
                    Amendable = h.dus.ViewDocument == "A",
                    AllowAllocation = h.dus.AllowAllocation
                }).ToList();

            // Grouping only yields the distinct types; each property re-scans the whole result
            // list for that type. For example, PO rows with status 10 (A, Y) and status 20 (V, N)
            // give AvailableStatusList [10] and Amendable true, and Creatable is true if any PO
            // row has AllowedToCreate Y.
            var list = results.GroupBy(g => g.DocType)
                .Select(s => new DocumentAccess()
                {
                    DocumentType = s.Key,
                    AvailableStatusList = results.Where(a => a.DocType == s.Key && a.Amendable && a.AllowAllocation == "Y").Select(x => x.PopStatus).ToList(),
                    Creatable = results.Any(t => t.DocType == s.Key && t.AllowedToCreate == "Y"),
                    Amendable = results.Any(x => x.DocType == s.Key && x.Amendable == true)
                }).ToList();

            // An invoice type that is already creatable stays so only if the settings name an
            // invoice document code and a header with that code exists. If the settings or the
            // code are missing, the flag is left unchanged.
            var invoiceAccess = list.FirstOrDefault(x => x.DocumentType == "INV");
            if (invoiceAccess != null && invoiceAccess.Creatable)
            {
                var settings = GetPurchasingSettings();
                if (settings != null)
                {
                    if (!string.IsNullOrEmpty(settings.Invoice?.InvoiceDocument?.Code))
                    {
                        var loadoption = new LoadOptions()
                        {
                            Filter = $"Code == \"{settings.Invoice.InvoiceDocument.Code}\"",
                            SecurityFilter = SecurityFilters.None
                        };

                        var count = _accountingDocumentTypeService.LoadHeaders(loadoption)?.Count;
                        // count is a nullable int, so a null header list compares as false and
                        // makes invoices non-creatable.
                        if (count > 0)
                        {
                            invoiceAccess.Creatable = true;
                        }
                        else
                        {
                            invoiceAccess.Creatable = false;
                        }
                    }
                }
            }


            return list;
        }

        /// <summary>
        /// Returns Ids of the document's detail lines whose ReferenceNumber matches some link's
        /// SourceReferenceNumber. The inner join gives one row per matching link, so Distinct keeps
        /// a line with several links from being listed twice; no matches give an empty list.
        /// </summary>
        public List<int> CheckDetailLineProgression(int documentId)
        {
            var progressedLineIdsQuery = _standardDataContext.PurchasingDetailLines.AsQueryable()
              .Join(_standardDataContext.PurchasingDetailLinks.AsQueryable(),
                  detailLine => new
                  {
                      Id = detailLine.ReferenceNumber
                  },
                  detailLink => new
                  {
                      Id = detailLink.SourceReferenceNumber
                  },
                  (detailLine, detailLink) => new { detailLine, detailLink })
              .Where(h => h.detailLine.DocumentId == documentId && h.detailLink != null)
              .Select(h => h.detailLine.Id.Value);

            return progressedLineIdsQuery.Distinct().ToList();
        }

        /// <summary>
        /// A null result is handled by AvailableDocumentTypes, which then leaves invoice access as
        /// computed.
        /// </summary>
        private PurchaseSettings GetPurchasingSettings()
        {
            var request = new Braremex.Domain.Requests.LoadModuleSettingRequest()
            {
                ModuleName = "purchasing",
                SettingName = "PurchasingSettings"
            };

            return _settingsService.LoadSetting<PurchaseSettings>(request);


        }

        /// <summary>
        /// The session is not disposed, but the three injected services are, so they must not be
        /// used elsewhere after this call.
        /// </summary>
        public void Dispose()
        {
            _settingsService?.Dispose();
            _accountingDocumentTypeService?.Dispose();
            _standardDataContext?.Dispose();
        }
    }
}

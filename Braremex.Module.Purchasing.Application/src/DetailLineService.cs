/*
 * Serves purchasing detail lines in three ways: tracing the chain of documents linked to a line,
 * describing a line's analysis fields, and posting a write-off document. LoadLinks takes a line's
 * own outgoing links and then gathers every document reachable backwards and forwards through
 * PurchasingDetailLinks, using LoadBackwardLinks and LoadForwardLinks. It adds the accounting
 * lines reached from invoices and sorts the result by document stage. GetAnalysisFields and
 * GetAllAnalysisFields turn a nominal's userfield set into field descriptions with filters and
 * carried-over values, for one line or a batch. All queries go through one data context, which
 * Dispose releases.
 */
using Braremex.Application.Services;
using Braremex.Data.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Module.Purchasing.Application
{
    /// <summary>
    /// Implements IDetailLineService and IDisposable. Every read goes through the injected data
    /// context, and disposing the service disposes that context too.
    /// </summary>
    public class DetailLineService : IDetailLineService, IDisposable
    {
        /// <summary>
        /// Source for every query in the class. It is disposed in Dispose, so it must not be used
        /// after the service is disposed.
        /// </summary>
        private readonly IStandardDataContext _dataContext;

        /// <summary>
        /// Injected session; the constructor switches it to interactive mode.
        /// </summary>
        private readonly IPSFSession _melretixNetSession;

        private const string Woff = "WOFF";

        /// <summary>
        /// Used only by WriteOffDetailLines, to post the write-off document.
        /// </summary>
        private readonly PurchasingDocumentService _purchasingDocumentService;

        public DetailLineService(IStandardDataContext dataContext, IPSFSession melretixNetSession,
            PurchasingDocumentService purchasingDocumentService)
        {
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
            _melretixNetSession = melretixNetSession ?? throw new ArgumentNullException(nameof(melretixNetSession));
            // The mode is set on the session object that was passed in, so other holders of the
            // same session see the change.
            _melretixNetSession.AppMode = MELRETIXNetObjects.MELRETIXNetSystem.AppModes.Interactive;
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
        }

        /// <summary>
        /// Returns three groups, all sorted together. The first is one summary entry for the line's
        /// own outgoing links, with their quantities summed. The second is every document reachable
        /// backwards and forwards. The third is the accounting lines reached from invoices. An
        /// empty list means the line has no links in either direction.
        /// </summary>
        public List<DetailLinks> LoadLinks(int refNumber)
        {
            var backwardList = new List<DetailLinks>();

            var forwardList = new List<DetailLinks>();

            var resultList = new List<DetailLinks>();

            // Only Quantity is ever set on this placeholder link. The other link fields keep their
            // defaults.
            var ownLinksSummary = new DetailLinks() { DetailLine = null, DetailLink = new PurchasingDetailLink() };
            #region Requested line's own outgoing links

            // One row per link whose source is the requested line.
            var detailLinkList = _dataContext.PurchasingDetailLines.AsQueryable()
                .Where(x => x.ReferenceNumber == refNumber).Join(_dataContext.PurchasingDetailLinks.AsQueryable(),
                    detailLine1 => detailLine1.ReferenceNumber,
                    detailLink1 => detailLink1.SourceReferenceNumber,
                    (detailLine1, detailLink1) => new DetailLinks()
                    {
                        DetailLine = new LinkDetailLine()
                        {
                            DocumentNumber = detailLine1.DocumentNumber,
                            DocumentType = detailLine1.DocumentType,
                            Id = detailLine1.Id.Value,
                            OrderProcessingStatus = detailLine1.OrderProcessingStatus,
                            ReferenceNumber = detailLine1.ReferenceNumber,
                            UserId = detailLine1.UserId,
                            DocumentDate = detailLine1.DocumentDate
                        },
                        DetailLink = detailLink1
                    }).ToList();

            // With no outgoing links, no summary entry is added. resultList then stays empty, and
            // the invoice lookup below falls back to the forward documents.
            if (detailLinkList.Count != 0)
            {
                ownLinksSummary.DetailLine = detailLinkList.First().DetailLine;
                // Quantities of all outgoing links are summed. For example, links of 3 and 2 give
                // a summary quantity of 5. The line details come from the first joined row.
                ownLinksSummary.DetailLink.Quantity = detailLinkList.Sum(x => x.DetailLink.Quantity);
                resultList.Add(ownLinksSummary);
            }

            #endregion

            // Deferred query over resultList. It finds an invoice only when the requested line is
            // itself an invoice with outgoing links.
            var invoices = resultList.Where(x => x.DetailLine.DocumentType == "INV");

            DetailLinks accountingLink = null;

            // Each direction starts with a fresh accumulator at position 0. The recursive loaders
            // fill it in place and return the same list.
            backwardList = LoadBackwardLinks(refNumber, backwardList, 0);

            forwardList = LoadForwardLinks(refNumber, forwardList, 0);

            #region Accounting links for invoices

            if (invoices.Count() == 0)
            {
                // Also deferred. This query reads forwardList, and the loop below appends to that
                // list.
                invoices = forwardList.Where(x => x.DetailLine.DocumentType == "INV");
            }

            if (invoices.Count() > 0)
            {
                // ToList takes a snapshot before the loop. Otherwise, adding to forwardList while
                // the deferred query enumerates it would throw for a modified collection.
                foreach (var invoice in invoices.ToList())
                {
                    // Returns null when the invoice has no link to an accounting line.
                    accountingLink = LoadAccountingLink(invoice.DetailLine.ReferenceNumber);

                    if (accountingLink != null)
                    {
                        // LoadAccountingLink does not set UserId, and its quantity comes from the
                        // raw link. Both are overwritten with the invoice entry's values. For the
                        // summary entry, that quantity is the summed total.
                        accountingLink.DetailLink.Quantity = invoice.DetailLink.Quantity;
                        accountingLink.DetailLine.UserId = invoice.DetailLine.UserId;
                        forwardList.Add(accountingLink);
                    }
                }
            }
            #endregion
            

            // Ranks by stage: REQ 1, PORD 2, GRN 3, INV 4, and any other type, such as accounting
            // lines, 5. Within a rank, entries are ordered by date. For example, a GRN dated
            // before a PORD still comes after it.
            return
                backwardList.Concat(forwardList).Concat(resultList).OrderBy(x =>
                        x.DetailLine.DocumentType == "REQ"
                            ? 1
                            : x.DetailLine.DocumentType == "PORD"
                                ? 2
                                : x.DetailLine.DocumentType == "GRN"
                                    ? 3
                                    : x.DetailLine.DocumentType == "INV"
                                        ? 4
                                        : 5)
                    .ThenBy(x => x.DetailLine.DocumentDate).ToList();
        }

        /// <summary>
        /// Builds the field list for a nominal's userfield set. If a previous line id is given,
        /// values are carried over from that line's purchasing or accounting analysis values,
        /// depending on isAccountingDocument.
        /// </summary>
        public List<DetailLineAnalysisField> GetAnalysisFields(string nominalCode, bool isAccountingDocument,
            int? previousDetailLineId)
        {
            // A blank or whitespace-only code also raises ArgumentNullException, not just null.
            if (string.IsNullOrWhiteSpace(nominalCode))
            {
                throw new ArgumentNullException(nameof(nominalCode));
            }

            var nominal = _dataContext.Nominals.AsQueryable()
                .FirstOrDefault(f => f.Code == nominalCode);

            if (nominal == null)
            {
                throw new FrameworkException("Cannot find the nominal");
            }

            // A nominal without a userfield set has no analysis fields. An empty list is returned
            // rather than an error.
            if (!nominal.UserFieldSetId.HasValue)
            {
                return new List<DetailLineAnalysisField>();
            }

            var userFieldSets = GetUserfieldSets(nominal.UserFieldSetId.GetValueOrDefault());

            var analysisFields = new List<DetailLineAnalysisField>();

            foreach (var entry in userFieldSets)
            {
                // One query per set entry. Entries whose definition is not found are skipped
                // silently.
                var userfieldDefinition = GetUserfieldDefinition(entry.UserFieldId);

                if (userfieldDefinition != null)
                {
                    var daf = new DetailLineAnalysisField()
                    {
                        DataType = userfieldDefinition.DataType,
                        UserfieldId = userfieldDefinition.Id,
                        UserfieldTitle = userfieldDefinition.Title.Replace("DAF_", ""),
                        Required = entry.IsMandatory
                    };

                    if (userfieldDefinition.DataType == UserfieldTypes.KeyListKey &&
                        !string.IsNullOrWhiteSpace(userfieldDefinition.KeyListCode))
                    {
                        // Yields a filter such as KeylistCode == "ABC". A key-list field without a
                        // code gets no filter.
                        daf.Filter = BuildFilter(userfieldDefinition.DataType, userfieldDefinition.KeyListCode);
                    }

                    if (userfieldDefinition.DataType == UserfieldTypes.AccountFromLedger ||
                        userfieldDefinition.DataType == UserfieldTypes.Nominal)
                    {
                        // Ledger-bound fields get a filter only when a ledger is set. For example,
                        // ledger 7 gives " LedgerId == 7".
                        if (userfieldDefinition.LedgerId.HasValue)
                        {
                            daf.Filter = BuildFilter(userfieldDefinition.DataType, userfieldDefinition.LedgerId.Value.ToString());
                        }
                    }

                    analysisFields.Add(daf);
                }
            }

            // Previous values are matched by userfield id. A value for a field not in the current
            // set is dropped. If several values share an id, the last one wins.
            if (previousDetailLineId.HasValue)
            {
                if (!isAccountingDocument)
                {
                    var previousFields = LoadPurchasingDetailAnalysisFieldsFromDetailId(previousDetailLineId.Value);

                    foreach (var daf in previousFields)
                    {
                        var target = analysisFields.FirstOrDefault(f => f.UserfieldId == daf.UserFieldId);
                        if (target != null)
                        {
                            target.Value = daf.Value;
                        }
                    }
                }
                else
                {
                    var previousFields = LoadAccountingDetailAnalysisFieldsFromDetailId(previousDetailLineId.Value);

                    foreach (var daf in previousFields)
                    {
                        var target = analysisFields.FirstOrDefault(f => f.UserfieldId == daf.UserFieldId);
                        if (target != null)
                        {
                            target.Value = daf.Value;
                        }
                    }
                }
            }

            return analysisFields;
        }

        /// <summary>
        /// Batch form of GetAnalysisFields for purchasing lines. It loads lines, nominals, set
        /// entries, definitions and saved values in a few bulk queries, then builds one entry per
        /// requested id in request order.
        /// </summary>
        public List<DocumentDetailLineAnalysisFields> GetAllAnalysisFields(List<int> ids)
        {
            var retVal = new List<DocumentDetailLineAnalysisFields>();

            // Ids with no matching line are skipped in the loop below. A duplicated id yields a
            // duplicated result entry.
            var lines = _dataContext.PurchasingDetailLines.AsQueryable()
                .Where(x => ids.Contains(x.Id.Value)).ToList();

            var nominalCodes = lines.Select(x => x.NominalCode);

            var nominals = _dataContext.Nominals.AsQueryable().Where(x => nominalCodes.Contains(x.Code))
                .ToList();

            var userFieldSetIds = nominals.Select(x => x.UserFieldSetId).Distinct();

            // All returns true on an empty sequence. So an empty id list, or ids with no matching
            // lines, returns an empty list here.
            if (userFieldSetIds.All(x => !x.HasValue))
            {
                return retVal;
            }

            var userFieldSets = _dataContext.UserfieldSetEntries.AsQueryable()
                .Where(x => userFieldSetIds.Contains((int?)x.SetId))
                .ToList();

            var userfieldIds = userFieldSets.Select(x => x.UserFieldId);

            var userfields = _dataContext.UserfieldDefinitions.AsQueryable().Where(x => userfieldIds.Contains(x.Id)).ToList();

            // Only purchasing analysis values are read. Unlike GetAnalysisFields, there is no
            // accounting-document path.
            var previousFields = _dataContext.PurchasingDetailAnalysisValues.AsQueryable()
                .Where(x => ids.Contains(x.DetailId))
                .ToList();

            foreach (var id in ids)
            {
                var line = lines.FirstOrDefault(x => x.Id == id);

                if (line != null)
                {
                    var analysisFields = new List<DetailLineAnalysisField>();

                    var nominal = nominals.FirstOrDefault(x => x.Code == line.NominalCode);

                    // This is null when the nominal is missing or has no set. No entry then
                    // matches the filter below, so the line still gets a result with an empty
                    // field list.
                    var userFieldSetId = nominal?.UserFieldSetId;

                    foreach (var entry in userFieldSets.Where(x => x.SetId == userFieldSetId))
                    {
                        var userfieldDefinition = userfields.FirstOrDefault(x => x.Id == entry.UserFieldId);

                        var daf = new DetailLineAnalysisField()
                        {
                            DataType = userfieldDefinition.DataType,
                            UserfieldId = userfieldDefinition.Id,
                            UserfieldTitle = userfieldDefinition.Title.Replace("DAF_", ""),
                            Required = entry.IsMandatory,
                            Value = previousFields.FirstOrDefault(x => x.DetailId == id && x.UserFieldId == entry.UserFieldId)?.Value
                        };

                        if (userfieldDefinition.DataType == UserfieldTypes.KeyListKey &&
                            !string.IsNullOrWhiteSpace(userfieldDefinition.KeyListCode))
                        {
                            daf.Filter = BuildFilter(userfieldDefinition.DataType, userfieldDefinition.KeyListCode);
                        }

                        if (userfieldDefinition.DataType == UserfieldTypes.AccountFromLedger ||
                            userfieldDefinition.DataType == UserfieldTypes.Nominal)
                        {
                            if (userfieldDefinition.LedgerId.HasValue)
                            {
                                daf.Filter = BuildFilter(userfieldDefinition.DataType, userfieldDefinition.LedgerId.Value.ToString());
                            }
                        }

                        analysisFields.Add(daf);
                    }

                    var lineFields = new DocumentDetailLineAnalysisFields()
                    {
                        DetailLineId = line.Id.Value,
                        DetailLineAnalysisFields = analysisFields
                    };
                    retVal.Add(lineFields);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Posts the supplied document as a new purchasing document and returns what the document
        /// service returns. Missing mandatory userfields are handled with the MinusOne action.
        /// </summary>
        public async Task<PurchasingDocument> WriteOffDetailLines(WriteOffRequest writeOffRequest)
        {
            if (writeOffRequest == null)
            {
                throw new ArgumentNullException(nameof(writeOffRequest));
            }

            if (writeOffRequest.Document == null)
            {
                throw new ArgumentNullException(nameof(writeOffRequest.Document));
            }

            var request = new PostDocumentRequest<PurchasingDocument>()
            {
                Document = writeOffRequest.Document,
                Options = new DocumentPostingOptions()
                {
                    MissingMandatoryUserfieldAction = MissingMandatoryUserfieldActions.MinusOne
                }

            };

            return await _purchasingDocumentService.Add(request);
        }

        /// <summary>
        /// Returns a filter expression string for a field type, or an empty string for types that
        /// take no filter. The value is inserted into the expression as text.
        /// </summary>
        private static string BuildFilter(UserfieldTypes type, string value)
        {
            switch (type)
            {
                case UserfieldTypes.KeyListKey:

                    return $"KeylistCode == \"{value}\"";
                case UserfieldTypes.AccountFromLedger:
                case UserfieldTypes.Nominal:

                    return $" LedgerId == {value}";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// All entries of one userfield set, in database order.
        /// </summary>
        private List<UserfieldSetEntry> GetUserfieldSets(int setId)
        {
            return _dataContext.UserfieldSetEntries.AsQueryable().Where(w => w.SetId == setId).ToList();
        }

        /// <summary>
        /// Saved analysis values of one purchasing detail line.
        /// </summary>
        private List<PurchasingDetailAnalysisValue> LoadPurchasingDetailAnalysisFieldsFromDetailId(int detailLineId)
        {
            return _dataContext.PurchasingDetailAnalysisValues.AsQueryable()
                .Where(w => w.DetailId == detailLineId)
                .ToList();
        }

        /// <summary>
        /// Saved analysis values of one accounting detail line.
        /// </summary>
        private List<AccountingDetailAnalysisValue> LoadAccountingDetailAnalysisFieldsFromDetailId(int detailLineId)
        {
            return _dataContext.AccountingDetailAnalysisValues.AsQueryable()
                .Where(x => x.DetailId == detailLineId).ToList();
        }

        /// <summary>
        /// Returns null when no definition has this id, and callers skip such fields.
        /// </summary>
        private UserfieldDefinition GetUserfieldDefinition(int userfieldId)
        {
            return _dataContext.UserfieldDefinitions.AsQueryable()
                .FirstOrDefault(f => f.Id == userfieldId);
        }

        #region loading Links

        /// <summary>
        /// Walks towards source documents. It joins the line to links that target it and then to
        /// the source lines. New documents are appended to the shared links list, and each new one
        /// is walked in turn.
        /// </summary>
        private List<DetailLinks> LoadBackwardLinks(int refNum, List<DetailLinks> links,
            int index)
        {
            int countBefore = links.Count;

            #region Backward links: query and add new documents

            // There is one row per incoming link. Each row holds the source line and the link
            // itself.
            var detailLinkList = _dataContext.PurchasingDetailLines.AsQueryable()
                .Where(d => d.ReferenceNumber == refNum).Join(_dataContext.PurchasingDetailLinks.AsQueryable(),
                    detailLine1 => detailLine1.ReferenceNumber,
                    detailLink1 => detailLink1.TargetReferenceNumber,
                    (detailLine1, detailLink1) => new { detailLine1, detailLink1 }
                ).Join(_dataContext.PurchasingDetailLines.AsQueryable(),
                    ff => ff.detailLink1.SourceReferenceNumber,
                    detailLine2 => detailLine2.ReferenceNumber,
                    (hh, detailLine2) => new DetailLinks()
                    {
                        DetailLine = new LinkDetailLine()
                        {
                            DocumentNumber = detailLine2.DocumentNumber,
                            DocumentType = detailLine2.DocumentType,
                            Id = detailLine2.Id.Value,
                            OrderProcessingStatus = detailLine2.OrderProcessingStatus,
                            ReferenceNumber = detailLine2.ReferenceNumber,
                            UserId = detailLine2.UserId,
                            DocumentDate = detailLine2.DocumentDate
                        },
                        DetailLink = hh.detailLink1
                    }).ToList();

            for (int i = 0; i < detailLinkList.Count; i++)
            {
                var link = detailLinkList[i];

                // A document counts as already known when its number and type match. Only the
                // first line seen of each document is kept, including lines added earlier in this
                // same pass.
                if (!links.Any(x =>
                    x.DetailLine.DocumentNumber == link.DetailLine.DocumentNumber &&
                    x.DetailLine.DocumentType == link.DetailLine.DocumentType))
                {
                    links.Add(detailLinkList[i]);
                }
            }

            #endregion

            // Recursion happens only when this call added something. Since a document is never
            // added twice, the set of documents is finite and the walk ends.
            if (countBefore != links.Count)
            {
                var position = index;

                while (position < links.Count)
                {
                    position = position + 1;
                    // Recursion shares one accumulator list, so each call only needs to walk
                    // entries added since index. position is advanced before the call, so the nested call
                    // starts after the entry it was handed and does not revisit it. The walk ends
                    // once a pass adds no new document.
                    LoadBackwardLinks(links[position - 1].DetailLine.ReferenceNumber, links, position);

                }
            }

            return links;
        }

        /// <summary>
        /// Mirror of LoadBackwardLinks towards target documents. It follows links whose source is
        /// the line, then takes their target lines, with the same de-duplication and shared-list
        /// recursion.
        /// </summary>
        private List<DetailLinks> LoadForwardLinks(int refNum, List<DetailLinks> links,
            int index)
        {
            int countBefore = links.Count;

            #region Forward links: query and add new documents

            var detailLinkList = _dataContext.PurchasingDetailLines.AsQueryable()
                .Where(d => d.ReferenceNumber == refNum).Join(_dataContext.PurchasingDetailLinks.AsQueryable(),
                    detailLine1 => detailLine1.ReferenceNumber,
                    detailLink1 => detailLink1.SourceReferenceNumber,
                    (detailLine1, detailLink1) => new { detailLine1, detailLink1 }
                ).Join(_dataContext.PurchasingDetailLines.AsQueryable(),
                    ff => ff.detailLink1.TargetReferenceNumber,
                    detailLine2 => detailLine2.ReferenceNumber,
                    (hh, detailLine2) => new DetailLinks()
                    {
                        DetailLine = new LinkDetailLine()
                        {
                            DocumentNumber = detailLine2.DocumentNumber,
                            DocumentType = detailLine2.DocumentType,
                            Id = detailLine2.Id.Value,
                            OrderProcessingStatus = detailLine2.OrderProcessingStatus,
                            ReferenceNumber = detailLine2.ReferenceNumber,
                            UserId = detailLine2.UserId,
                            DocumentDate = detailLine2.DocumentDate
                        },
                        DetailLink = hh.detailLink1
                    }).ToList();

            for (int i = 0; i < detailLinkList.Count; i++)
            {
                var link = detailLinkList[i];

                if (!links.Any(x =>
                    x.DetailLine.DocumentNumber == link.DetailLine.DocumentNumber &&
                    x.DetailLine.DocumentType == link.DetailLine.DocumentType))
                {
                    links.Add(detailLinkList[i]);
                }
            }

            #endregion

            if (countBefore != links.Count)
            {
                var position = index;

                // links.Count is read on every pass, so entries appended by nested calls are
                // visited as well.
                while (position < links.Count)
                {
                    position = position + 1;
                    LoadForwardLinks(links[position - 1].DetailLine.ReferenceNumber, links, position);

                }
            }

            return links;
        }

        /// <summary>
        /// Follows an invoice line's outgoing links into AccountingDetailLines and returns one
        /// match, or null. The date comes from the invoice line and the status from the accounting
        /// line's Status. UserId is left for the caller to fill in.
        /// </summary>
        private DetailLinks LoadAccountingLink(int refNum)
        {
            #region Invoice to accounting line query

            return _dataContext.PurchasingDetailLines.AsQueryable().Where(d => d.ReferenceNumber == refNum)
                .Join(_dataContext.PurchasingDetailLinks.AsQueryable(), detailLine1 => detailLine1.ReferenceNumber,
                    detailLink1 => detailLink1.SourceReferenceNumber,
                    (detailLine1, detailLink1) => new { detailLine1, detailLink1 }
                ).Join(_dataContext.AccountingDetailLines.AsQueryable(),
                    ff => ff.detailLink1.TargetReferenceNumber,
                    detailLine2 => detailLine2.ReferenceNumber, (hh, detailLine2) => new DetailLinks()
                    {
                        DetailLine = new LinkDetailLine()
                        {
                            DocumentNumber = detailLine2.DocumentNumber,
                            DocumentType = detailLine2.DocumentType,
                            Id = detailLine2.Id.Value,
                            ReferenceNumber = detailLine2.ReferenceNumber,
                            DocumentDate = hh.detailLine1.DocumentDate,
                            OrderProcessingStatus = detailLine2.Status
                        },
                        DetailLink = hh.detailLink1
                    }).FirstOrDefault();

            #endregion
        }
        #endregion

        /// <summary>
        /// Releases the data context.
        /// </summary>
        public void Dispose()
        {
            _dataContext?.Dispose();
        }
    }
}

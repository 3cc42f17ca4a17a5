// Stand-in for the legacy MELRETIXNetObjects engine: documents, their lines and document types.
// Document: 0 id, 1 number, 2 type, 6 period, 7 year, 17 currency. Line: 0 id, 1 document id, 5 nominal,
// 7 account, 21 account, 22 document, 23 home, 24 nominal value, 29 allocation number. Document type: 0 code,
// 1 access, 4 initial status, 7 range type, 9 reversal type.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Braremex.Domain.Common;

namespace MELRETIXNetObjects
{
    /// <summary>Options of the next document posting (set by the callers, kept with the business object).</summary>
    public class PSFDocumentOptions
    {
        public bool CheckAllDates { get; set; } = true;
        public bool AllowAfterPeriodEnd { get; set; }
        public bool AllowBeforePeriodStart { get; set; }
        public bool AllowBeforeOldDays { get; set; }
        public bool AllowAfterToday { get; set; }
        public bool AllowPostToClosedPeriod { get; set; }
        public bool UseAlternateDocNum { get; set; }
        public bool ComputeCurrencies { get; set; }
        public bool IgnoreInputAllowed { get; set; }
        public bool IgnoreTaxDates { get; set; }
        public bool TestMode { get; set; }
        public bool ForceUserValues { get; set; }
        public bool RelaxValidation { get; set; }
        public bool PostingFromHold { get; set; }
        public bool NoDeleteHoldComments { get; set; }
        public bool DirectAllocation { get; set; }
        public bool IgnorePaymentTerms { get; set; }
        public bool PreserveInputDate { get; set; }
        public bool NoXref { get; set; }
        public bool DisableBudgetCheck { get; set; }
        public string ReversingDocType { get; set; }
        public string ReversingDocYear { get; set; }
        public string ReversingDocPeriod { get; set; }
        public int ReversingDocNum { get; set; }
        public DateTime ReversingDocDate { get; set; }
        public PostingDestinations PostingDestination { get; set; }
        public DocumentCurrencySources DocCurrencySource { get; set; }
        public ReversePostingOptions ReversePosting { get; set; }
        public MissingMandatoryUserfieldActions MissingMandatoryUserfield { get; set; }
        public DefaultPeriodMethods DefaultPeriodMethod { get; set; }
        public CrossReferenceModes XRefMode { get; set; }
    }

    public interface IPSFBO_Documents : IPSFBO_Base
    {
        PSFDocumentOptions Options { get; }
        bool Allocate0(string detailIdsCsv);
        bool Allocate1(string documentSelectionCriteria, string nominalCode, string accountCode);
        bool Allocate2(string allocationValuesCsv, string currencyWriteOffDocType, string allocationWriteOffDocType);
        bool CanCreate(string documentType, ref string initialStatus);
        IsInUse CheckDocType(string documentType);
        IPSFNetDataList DetailList(string detailIdsCsv, string order, bool fromHold, SecurityFilters securityFilter);
        IPSFNetDataItem DocType(string documentType);
        IPSFNetDataItem Document(string documentType, int documentNumber);
        PSFBO_Documents_Base.DNERR GetDocNum(string documentType, ref int docNum, bool skipDocCheck, bool getNextDoc);
        bool HasTemplate(string documentType);
        bool IsCommitted(string documentType, string status);
        void MoveDocIntoPeriod(string documentType, int documentNumber);
        void MoveDocIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode);
        MELRETIXBusinessObjectBase.StatusUpdateResult MoveDocumentOutOfHold(int documentId);
        MELRETIXBusinessObjectBase.StatusUpdateResult PromoteDocumentToActuals(int documentId);
        DocumentNumberSequenceType SeqControl(string documentType);
        SignReversalType SignReversal(string documentType);
        void SimplePurchDocEvent(string documentType, int documentNumber, string eventType, string action, string oldValue, string newValue);
        bool UserCanPostToNominalAccount(string nominalCode, string accountCode, string companyCode);
    }

    public class PSFBO_Documents_Base : MELRETIXBusinessObjectBase
    {
        public enum DNERR { DNERR_SUCCESS = 0, DNERR_NOTYPE = 1, DNERR_INUSE = 2 }

        public static class FieldIndices
        {
            /// <summary>Fields of a purchasing document: supplier (location), delivery location (address), year, period.</summary>
            public enum DocumentIndices { idxSupplierCode = 19, idxDeliveryLocationCode = 15, idxYearCode = 7, idxPeriodCode = 6 }
        }
    }

    public class PSFBO_Documents : PSFBO_Documents_Base, IPSFBO_Documents
    {
        /// <summary>Status a document is given while it is held.</summary>
        private const string HoldStatus = "H";

        public PSFDocumentOptions Options { get; } = new PSFDocumentOptions();

        /// <summary>Allocates the lines together when their home values net to zero.</summary>
        public bool Allocate0(string detailIdsCsv) => Allocate(Ids(detailIdsCsv).Select(id => Tuple.Create(id, (decimal?)null)).ToList(), false);

        /// <summary>Allocates together all unallocated lines on the nominal (and account) of documents whose type is in
        /// the comma-separated criteria ("*" = any type), when they net to zero.</summary>
        public bool Allocate1(string documentSelectionCriteria, string nominalCode, string accountCode)
        {
            var types = (documentSelectionCriteria ?? string.Empty).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            var ids = Rows<PSFCI_Detail>().Where(r => Same(r.V(5), nominalCode) && (string.IsNullOrEmpty(accountCode) || Same(r.V(7), accountCode))
                                                      && CUtils.VarAsInt(r.V(29)) == 0
                                                      && (types.Contains("*") || types.Any(t => Same(r.V(2), t))))
                .Select(r => Tuple.Create(r.Id, (decimal?)null)).ToList();
            return ids.Count > 0 && Allocate(ids, false);
        }

        /// <summary>Allocates "id=value" (part of a line) and "id" (whole line) entries; with a write-off document type a
        /// difference is allowed (it is left to be written off).</summary>
        public bool Allocate2(string allocationValuesCsv, string currencyWriteOffDocType, string allocationWriteOffDocType)
        {
            var entries = new List<Tuple<int, decimal?>>();
            foreach (var part in (allocationValuesCsv ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pieces = part.Split('=');
                if (!int.TryParse(pieces[0].Trim(), out var id))
                    return false;
                entries.Add(Tuple.Create(id, pieces.Length > 1 ? CUtils.VarAsDecimal(pieces[1]) : (decimal?)null));
            }
            return Allocate(entries, !string.IsNullOrEmpty(allocationWriteOffDocType) || !string.IsNullOrEmpty(currencyWriteOffDocType));
        }

        private bool Allocate(List<Tuple<int, decimal?>> entries, bool allowDifference)
        {
            Errors.Clear();
            if (entries.Count == 0)
                return false;
            var lines = entries.Select(e => LegacyStore.FindById<PSFCI_Detail>(RequireSession(), e.Item1)).ToList();
            if (lines.Any(l => l == null || CUtils.DataValueAsInt(l, 29) != 0))
            {
                Errors.Add(10, "A line to allocate does not exist or is already allocated.");
                return false;
            }
            var total = entries.Select((e, i) => e.Item2.HasValue ? Math.Sign(CUtils.VarAsDecimal(lines[i].Value(23))) * e.Item2.Value : CUtils.VarAsDecimal(lines[i].Value(23))).Sum();
            if (total != 0m && !allowDifference)
            {
                Errors.Add(11, $"The lines do not balance (difference {total}).");
                return false;
            }
            var allocation = LegacyStore.NextSequence(RequireSession().ServerName, LegacyStore.Db(RequireSession()), "ALLOCATION");
            for (var i = 0; i < lines.Count; i++)
            {
                var part = entries[i].Item2;
                var value = CUtils.VarAsDecimal(lines[i].Value(23));
                if (part.HasValue && Math.Abs(part.Value) < Math.Abs(value))
                    SplitOff(lines[i], (Math.Abs(value) - Math.Abs(part.Value)) / Math.Abs(value));
                lines[i].SetValue(29, allocation);
                LegacyStore.Save(lines[i], RequireSession());
            }
            return true;
        }

        /// <summary>A line allocated in part keeps the allocated part; the rest (that share of each of its values) becomes a
        /// new unallocated line of its document.</summary>
        private void SplitOff(PSFNetDataItem line, decimal share)
        {
            var rest = new PSFCI_Detail { Session = RequireSession() };
            foreach (var field in line.Fields.Where(f => f.Key != 0 && f.Key != 4 && f.Key != 29))
                rest.Fields[field.Key] = field.Value;
            foreach (var field in new[] { 21, 22, 23, 24, 25 })
            {
                var amount = CUtils.VarAsDecimal(line.Value(field));
                var split = Math.Round(amount * share, 2, MidpointRounding.AwayFromZero);
                rest.SetValue(field, split);
                line.SetValue(field, amount - split);
            }
            LegacyStore.Save(rest, RequireSession());
        }

        /// <summary>The type must exist and the group's level reach its access level; where the group has a row for the
        /// type in MP_DOCUSER, its ALLOWCREATE must be Y and its INITIALSTATUS is the initial status, else the type's.</summary>
        public bool CanCreate(string documentType, ref string initialStatus)
        {
            var type = DocType(documentType);
            if (type == null)
                return false;
            var session = RequireSession();
            string allowCreate = null, groupStatus = null;
            LegacyStore.Read(session, "SELECT ALLOWCREATE, INITIALSTATUS FROM MP_DOCUSER WHERE SQSUSERGROUP = @group AND DOCTYPE = @type",
                new[] { new SqlParameter("@group", session.UserGroup), new SqlParameter("@type", documentType) },
                row => { allowCreate = CUtils.VarAsStr(row[0]); groupStatus = CUtils.VarAsStr(row[1]); });
            initialStatus = allowCreate != null ? groupStatus : CUtils.DataValueAsStr(type, 4);
            return (allowCreate == null || PSFBO_Indices.IsYes(allowCreate))
                   && (session.IsSuperUser || session.GroupAccessLevel >= Math.Max(1, CUtils.DataValueAsInt(type, 1)));
        }

        /// <summary>A document type is in use once a document of it exists.</summary>
        public IsInUse CheckDocType(string documentType) => InUse(DocType(documentType));

        /// <summary>The lines with the listed ids, in the order listed. Held documents and line security are not kept by
        /// the stand-in, so fromHold and securityFilter do not narrow the list.</summary>
        public IPSFNetDataList DetailList(string detailIdsCsv, string order = null, bool fromHold = false, SecurityFilters securityFilter = default(SecurityFilters))
        {
            var list = new PSFNetDataList(typeof(PSFCI_Detail), RequireSession(), new Assoc { Child = typeof(PSFCI_Detail), Owned = false });
            list.Load(Ids(detailIdsCsv).Select(id => LegacyStore.FindById<PSFCI_Detail>(RequireSession(), id)).Where(l => l != null).ToList());
            return list;
        }

        public IPSFNetDataItem DocType(string documentType) => Find<PSFCI_DocumentType>(r => Same(r.V(0), documentType));

        public IPSFNetDataItem Document(string documentType, int documentNumber) =>
            Find<PSFCI_Document>(r => Same(r.V(2), documentType) && CUtils.VarAsInt(r.V(1)) == documentNumber);

        public IPSFNetDataItem Document(int documentId) => Find<PSFCI_Document>(r => r.Id == documentId);

        /// <summary>With getNextDoc, takes the next number of the type; otherwise checks the number given. Unless
        /// skipDocCheck, the type must exist and the number must not be used.</summary>
        public DNERR GetDocNum(string documentType, ref int docNum, bool skipDocCheck, bool getNextDoc)
        {
            if (!skipDocCheck && DocType(documentType) == null)
            {
                docNum = int.MinValue;
                return DNERR.DNERR_NOTYPE;
            }
            if (getNextDoc)
                docNum = LegacyStore.NextDocumentNumber(RequireSession(), LegacyData.Upper(documentType));
            else if (!skipDocCheck && Document(documentType, docNum) != null)
                return DNERR.DNERR_INUSE;
            return DNERR.DNERR_SUCCESS;
        }

        /// <summary>A type has a template when a recurring document is made from it.</summary>
        public bool HasTemplate(string documentType) => Exists<PSFCI_RecurringDocument>(r => Same(r.V(8), documentType));

        /// <summary>Whether the status (or, for "", the type's initial status) commits the amount.</summary>
        public bool IsCommitted(string documentType, string status)
        {
            if (string.IsNullOrEmpty(status))
                status = CUtils.DataValueAsStr(DocType(documentType), 4);
            var documentStatus = status.Length == 0 ? null : Find<PSFCI_DocumentStatus>(r => Same(r.V(0), status));
            return documentStatus != null && PSFBO_Indices.IsYes(documentStatus.Value(6));
        }

        /// <summary>Moves the document into today's period.</summary>
        public void MoveDocIntoPeriod(string documentType, int documentNumber)
        {
            using (var periods = new PSFBO_Periods())
            {
                periods.SetSession(RequireSession());
                var today = periods.TodaysPeriod(false) ?? throw new MelretixExceptionBase("There is no period to move the document into.");
                MoveDocIntoPeriod(documentType, documentNumber, CUtils.DataValueAsStr(today, 1), CUtils.DataValueAsStr(today, 2));
            }
        }

        public void MoveDocIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode)
        {
            var document = Document(documentType, documentNumber) ?? throw new MelretixExceptionBase($"The document {documentType} {documentNumber} does not exist.");
            using (var periods = new PSFBO_Periods())
            {
                periods.SetSession(RequireSession());
                if (periods.CheckPeriod(yearCode, periodCode, true) == PeriodTypes.DoesNotExist)
                    throw new MelretixExceptionBase($"The period {yearCode}.{periodCode} does not exist.");
            }
            document.SetValue(7, yearCode);
            document.SetValue(6, periodCode);
            foreach (IPSFNetDataItem line in document.AssocList(DataTypes.PDetail))
            {
                line.SetValue(52, yearCode);
                line.SetValue(53, periodCode);
            }
            if (UpdateData(document) != StatusUpdateResult.FUR_Success)
                throw new MelretixExceptionBase(Errors.ToString(Environment.NewLine));
        }

        /// <summary>Takes a held document (and its lines) out of the hold status into its type's initial status.</summary>
        public StatusUpdateResult MoveDocumentOutOfHold(int documentId)
        {
            var document = Document(documentId);
            if (document == null)
                return Fail(20, $"The document {documentId} does not exist.");
            if (!Same(document.Value(11), HoldStatus))
                return Fail(21, $"The document {documentId} is not held.");
            var status = CUtils.DataValueAsStr(DocType(CUtils.DataValueAsStr(document, 2)), 4);
            document.SetValue(11, status);
            foreach (IPSFNetDataItem line in document.AssocList(DataTypes.PDetail))
                line.SetValue(14, status);
            return UpdateData(document);
        }

        /// <summary>Moves a register (commitment) document into the latest period for its input date.</summary>
        public StatusUpdateResult PromoteDocumentToActuals(int documentId)
        {
            var document = Document(documentId);
            if (document == null)
                return Fail(20, $"The document {documentId} does not exist.");
            using (var periods = new PSFBO_Periods())
            {
                periods.SetSession(RequireSession());
                var year = CUtils.DataValueAsStr(document, 7);
                var period = CUtils.DataValueAsStr(document, 6);
                if (periods.CheckPeriod(year, period, false) != PeriodTypes.Register)
                    return Fail(22, $"The document {documentId} is not in the register.");
                var latest = periods.LatestPeriod(CUtils.DataValueAsDate(document, 8), true);
                if (latest == null)
                    return Fail(23, "There is no period to promote the document into.");
                document.SetValue(7, CUtils.DataValueAsStr(latest, 1));
                document.SetValue(6, CUtils.DataValueAsStr(latest, 2));
            }
            return UpdateData(document);
        }

        /// <summary>From the type's range type: A automatic, R ranged, C controlled, else none.</summary>
        public DocumentNumberSequenceType SeqControl(string documentType)
        {
            switch (CUtils.DataValueAsStr(DocType(documentType), 7).Trim().ToUpperInvariant())
            {
                case "A": return DocumentNumberSequenceType.Automatic;
                case "R": return DocumentNumberSequenceType.Ranged;
                case "C": return DocumentNumberSequenceType.Controlled;
                default: return DocumentNumberSequenceType.None;
            }
        }

        /// <summary>From the type's reversal type: F first line, A all but the first, else none.</summary>
        public SignReversalType SignReversal(string documentType)
        {
            switch (CUtils.DataValueAsStr(DocType(documentType), 9).Trim().ToUpperInvariant())
            {
                case "F": return SignReversalType.FirstLine;
                case "A": return SignReversalType.AllExceptFirst;
                default: return SignReversalType.None;
            }
        }

        /// <summary>Records the event against the document (a row of MP_DOCEVENT).</summary>
        public void SimplePurchDocEvent(string documentType, int documentNumber, string eventType, string action, string oldValue, string newValue)
        {
            if (Document(documentType, documentNumber) == null)
                throw new MelretixExceptionBase($"The document {documentType} {documentNumber} does not exist.");
            var entry = new DocumentEventItem { Session = RequireSession() };
            entry.SetValue(0, LegacyData.Upper(documentType));
            entry.SetValue(1, documentNumber);
            entry.SetValue(2, eventType);
            entry.SetValue(3, action);
            entry.SetValue(4, oldValue);
            entry.SetValue(5, newValue);
            entry.SetValue(6, RequireSession().UserId);
            entry.SetValue(7, DateTime.Now);
            LegacyStore.Save(entry, RequireSession());
        }

        /// <summary>The nominal (and the account, when given) must exist and their post roles, if any, be held.</summary>
        public bool UserCanPostToNominalAccount(string nominalCode, string accountCode, string companyCode)
        {
            var session = RequireSession();
            var nominal = Find<PSFCI_Nominal>(r => Same(r.V(1), nominalCode));
            if (nominal == null || !HasRole(session, CUtils.DataValueAsStr(nominal, 32)))
                return false;
            if (string.IsNullOrEmpty(accountCode))
                return true;
            var account = Find<PSFCI_Account>(r => Same(r.V(2), accountCode));
            return account != null && HasRole(session, CUtils.DataValueAsStr(account, 42));
        }

        /// <summary>Saves the item as the base does; with ComputeCurrencies, the lines of a document without a currency of
        /// its own (so in the home currency) first take their account, home and nominal values from their document value.</summary>
        public new StatusUpdateResult UpdateData(IPSFNetDataItem item)
        {
            // Posted to hold: the document and its lines take the hold status, until MoveDocumentOutOfHold.
            if (Options.PostingDestination == PostingDestinations.Hold && item is PSFCI_Document held)
            {
                held.SetValue(11, HoldStatus);
                foreach (IPSFNetDataItem line in held.AssocList(DataTypes.PDetail))
                    line.SetValue(14, HoldStatus);
            }
            if (Options.ComputeCurrencies && item is PSFCI_Document document && CUtils.IsEmpty(document.Value(17)))
                foreach (IPSFNetDataItem line in document.AssocList(DataTypes.PDetail))
                    if (line.Value(22) != null)
                        foreach (var field in new[] { 21, 23, 24 })
                            line.SetValue(field, line.Value(22));
            return base.UpdateData(item);
        }

        /// <summary>Saves the documents of the collection together (each with its lines).</summary>
        public StatusUpdateResult UpdateData(PSFCL_Documents docs)
        {
            Errors.Clear();
            var items = docs.All.ToList();
            foreach (var item in items)
                LegacyStore.Validate(item, RequireSession(), Errors);
            if (Errors.ErrorCount > 0)
                return StatusUpdateResult.FUR_Failure;
            foreach (var item in items)
                LegacyStore.Save(item, RequireSession());
            return StatusUpdateResult.FUR_Success;
        }

        private static bool HasRole(IPSFSession session, string role) => role.Length == 0 || session.UserHasSecurityRole(role);

        private static IEnumerable<int> Ids(string csv) =>
            (csv ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => int.TryParse(p.Trim(), out var id) ? id : 0).Where(id => id > 0);
    }

    /// <summary>Event of a purchasing document: 0 type, 1 number, 2 event, 3 action, 4 old value, 5 new value, 6 user, 7 time.</summary>
    internal sealed class DocumentEventItem : PSFNetDataItem
    {
        internal override int[] Required => F(0, 1, 2);
    }
}

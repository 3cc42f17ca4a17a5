/*
 * Records authorise, reject and cancel decisions on accounting and purchasing documents. A call
 * acts either on every detail line the current user may act on, or on one purchasing detail line.
 * Each public call validates the request, loads the document through the business object, stamps
 * each eligible line's AuthUser with a "*STATUS*" marker, recomputes header status and amount,
 * saves through UpdateData and returns a DocumentAuthorisationResult read back from the item.
 * Rejections and cancellations also write reason and comment analysis entries and queue
 * PurchasingEvent rows on the request, which are saved only after the business object update.
 * Cancellation fills the request's ReferenceNumbers and SourceIds, which later steps use to reset
 * source line statuses and delete detail links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The session, business object, parameter service and data context come from the base class.
    /// The instance keeps its own caches (userfield ids and cancelled access per document type), so
    /// cached answers last as long as the instance.
    /// </summary>
    public class AuthorisationService : DataItemSecurityBaseService<AccountingDocument, PSFCI_Document.FieldIndices, PSFBO_Documents>, IAuthorisationService
    {
        private readonly IAccountUserfieldValueService _accountUserfieldValueService;
        /// <summary>
        /// Zero means not looked up yet or not found; the properties below retry the lookup while
        /// the value is zero.
        /// </summary>
        private int _rejectionReasonAnalysisFieldId;
        private int _rejectionCommentAnalysisFieldId;

        /// <summary>
        /// Caches CanAccessCancelledStatus per document type, negative answers included; the key
        /// holds no user group, so the first answer for a type is reused for the rest of this
        /// instance's life.
        /// </summary>
        private readonly Dictionary<string, bool> _cancelledAccessByDocumentType = new Dictionary<string, bool>();
        
        /// <summary>
        /// These codes are written to status fields as they are and, wrapped by AuthUserFromStatus,
        /// as AuthUser markers; for example AuthorisedStatus becomes "*AUTHORISED*".
        /// </summary>
        private const string AuthorisedStatus = "AUTHORISED";
        private const string RejectedStatus = "REJECTED";
        private const string CancelledStatus = "CANCELLED";
        private const string MixedStatus = "MIXED";
        private const string PartialStatus = "PARTIAL";
        private const string WriteOffStatus = "WOFF";

        /// <summary>
        /// Titles looked up in UserfieldDefinitions to find the userfields that receive the
        /// rejection reason code and the comment on each rejected or cancelled line.
        /// </summary>
        private const string RejectionReasonAnalysisFieldTitle = "DAF_Reason";
        private const string RejectionCommentAnalysisFieldTitle = "DAF_ReasonDetail";

        public AuthorisationService(IPSFSession melretixNetSession, PSFBO_Documents businessObject, IParameterService parameterService,IAccountUserfieldValueService accountUserfieldValueService, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            _accountUserfieldValueService = accountUserfieldValueService;
            // Posting options are set once on the business object here, so every UpdateData call
            // from this instance runs with them.
            ApplyPostingOptions();
        }

        /// <summary>
        /// A new Log is created on each access.
        /// </summary>
        protected override Log Log { get { return Log.CreateFor<AuthorisationService>(); } }

        private int RejectionReasonAnalysisFieldId
        {
            get
            {
                // A found id is cached; a missing field (lookup result 0) is not, so each later
                // access queries again until the field exists.
                if (_rejectionReasonAnalysisFieldId > 0) return _rejectionReasonAnalysisFieldId;
                _rejectionReasonAnalysisFieldId = LookupUserfieldId(RejectionReasonAnalysisFieldTitle);
                return _rejectionReasonAnalysisFieldId;
            }
        }
        private int RejectionCommentAnalysisFieldId
        {
            get
            {
                if (_rejectionCommentAnalysisFieldId > 0) return _rejectionCommentAnalysisFieldId;
                _rejectionCommentAnalysisFieldId = LookupUserfieldId(RejectionCommentAnalysisFieldTitle);
                return _rejectionCommentAnalysisFieldId;
            }
        }

        /// <summary>
        /// Marks every line pending for the current user id or group as authorised, then refreshes
        /// each line's Status from its nominal. It can also move the document into the latest open
        /// period before saving. Throws if the document is missing or no line is eligible.
        /// </summary>
        public DocumentAuthorisationResult AcceptAccountingDocument(AuthorisationRequest request)
        {
            // SetStatus runs before validation so ValidateRequest sees the authorised status and
            // skips the reason and comment checks; a null request stays null through ?. and fails
            // there with ArgumentNullException.
            ValidateAccountingRequest(request?.SetStatus(AuthorisedStatus));

            var documentId = request.Id;
            IPSFNetDataItem document = BusinessObject.Document(documentId);
            // The id was already found in the restricted list; this check covers a document the
            // business object cannot load as an existing item.
            if(document == null || document.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to find the document associated with this request.");
            }
           
            //Authorise Details
            var blockedCount = 0;
            var details = document.AssocList(DataTypes.PDetail);
            foreach (IPSFNetDataItem detailLine in details)
            {
                // A line is eligible only while its AuthUser still holds the current user's id or
                // group; a line already carrying a marker such as "*AUTHORISED*" counts as
                // blocked.
                if (!CanAcceptDetail(detailLine))
                {
                    blockedCount++;
                    continue;
                }
                detailLine.SetValue((int)PSFCI_Detail.FieldIndices.AuthUser, AuthUserFromStatus(AuthorisedStatus));
            }
            
            // Also true for a document with no detail lines (0 == 0), so an empty document throws.
            // Example: 3 lines with 1 eligible gives blockedCount 2, so the call goes on and only
            // that line changes.
            if(blockedCount == details.Count)
            {
                throw new FrameworkException("The current user is not allowed to authorise the specified document.");
            }

            // Runs over every line, not only those just authorised, and throws if any line's
            // nominal code cannot be resolved, before anything is saved.
            UpdateDetailStatuses(document);

            // Done before UpdateData so the new year and period are saved together with the
            // authorisation.
            if (request.MoveFromRegister)
            {
                MoveDocumentFromRegister(document);
            }

            MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(document);
            EnsureBusinessObjectSuccess(status);

            // The result is read from the item after UpdateData, so it shows the markers and
            // statuses just set.
            return CreateAuthorisationResult(document);
        }

        /// <summary>
        /// Same flow as acceptance, but lines get the rejected marker and the reason and comment
        /// analysis; statuses are not refreshed from nominals and the document is not moved from
        /// the register.
        /// </summary>
        public DocumentAuthorisationResult RejectAccountingDocument(AuthorisationRequest request)
        {
            ValidateAccountingRequest(request?.SetStatus(RejectedStatus));

            var documentId = request.Id;
            IPSFNetDataItem document = BusinessObject.Document(documentId);
            if(document == null || document.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to find the document associated with this request.");
            }
           
            //Authorise Details
            var blockedCount = 0;
            var details = document.AssocList(DataTypes.PDetail);
            foreach (IPSFNetDataItem detailLine in details)
            {
                // Eligibility uses the same user-or-group test as acceptance.
                if (!CanAcceptDetail(detailLine))
                {
                    blockedCount++;
                    continue;
                }
                detailLine.SetValue((int)PSFCI_Detail.FieldIndices.AuthUser, AuthUserFromStatus(RejectedStatus));
                // Reason and Comment were required by ValidateRequest because the status is not
                // authorised.
                AddDetailAnalysis(detailLine, request);
            }

            if(blockedCount == details.Count)
            {
                throw new FrameworkException("The current user is not allowed to authorise the specified document.");
            }

            MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(document);
            EnsureBusinessObjectSuccess(status);

            return CreateAuthorisationResult(document);
        }

        /// <summary>
        /// Here request.Id is a purchasing detail line id; it is resolved to its document id, which
        /// also applies the restricted-document and self-approval checks.
        /// </summary>
        public DocumentAuthorisationResult AcceptPurchasingDetail(AuthorisationRequest request)
        {
            var documentId = ResolvePurchasingDocumentId(request?.SetStatus(AuthorisedStatus));
            return AuthorisePurchasingDetail(request, documentId, CanAcceptDetail, AcceptPurchasingDetailLine);
        }
        
        /// <summary>
        /// Here request.Id is a document id and every eligible line is accepted.
        /// </summary>
        public DocumentAuthorisationResult AcceptPurchasingDocument(AuthorisationRequest request)
        {
            ValidatePurchaseRequest(request?.SetStatus(AuthorisedStatus));
            return AuthorisePurchasingDocument(request, CanAcceptDetail, AcceptPurchasingDetailLine);
        }

        /// <summary>
        /// Rejection uses the same user-or-group eligibility as acceptance but also writes analysis
        /// entries and queues a REJECTED event per line.
        /// </summary>
        public DocumentAuthorisationResult RejectPurchasingDetail(AuthorisationRequest request)
        {
            var documentId = ResolvePurchasingDocumentId(request?.SetStatus(RejectedStatus));
            return AuthorisePurchasingDetail(request, documentId, CanRejectDetail, RejectPurchasingDetailLine);
        }

        public DocumentAuthorisationResult RejectPurchasingDocument(AuthorisationRequest request)
        {
            ValidatePurchaseRequest(request?.SetStatus(RejectedStatus));
            return AuthorisePurchasingDocument(request, CanRejectDetail, RejectPurchasingDetailLine);
        }

        /// <summary>
        /// After the line is cancelled and saved, the source lines it came from get the backwards
        /// status and links targeting it are deleted. Both steps use the ReferenceNumbers and
        /// SourceIds that CancelPurchasingDetailLine added to the request; if cancelling throws,
        /// neither step runs.
        /// </summary>
        public DocumentAuthorisationResult CancelPurchasingDetail(AuthorisationRequest request)
        {
            var documentId = ResolvePurchasingDocumentId(request?.SetStatus(CancelledStatus));
            var result = AuthorisePurchasingDetail(request, documentId, CanCancelDetail, CancelPurchasingDetailLine);
            UpdateSourceDetailStatus(request);
            RemoveBackwardLinks(request);
            return result;
        }

        /// <summary>
        /// Runs only the follow-up steps of a cancellation, with whatever ReferenceNumbers,
        /// SourceIds and BackwardsProcessingStatus the caller placed on the request; no request
        /// validation or permission check runs here.
        /// </summary>
        public void ResetProgressedDetailLines(AuthorisationRequest request)
        {
            UpdateSourceDetailStatus(request);
            RemoveBackwardLinks(request);
        }

        /// <summary>
        /// Lines failing the role check are skipped, but a line that passes it and is of type INV,
        /// written off or progressed throws and stops the whole call before UpdateData.
        /// </summary>
        public DocumentAuthorisationResult CancelPurchasingDocument(AuthorisationRequest request)
        {
            ValidatePurchaseRequest(request?.SetStatus(CancelledStatus));
            var result = AuthorisePurchasingDocument(request, CanCancelDetail, CancelPurchasingDetailLine);
            UpdateSourceDetailStatus(request);
            RemoveBackwardLinks(request);
            return result;
        }

        private void ValidateRequest(AuthorisationRequest request)
        {
            if(request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Without workflow, this status is written to each accepted line's OrdProcStat, so it
            // must be present; with workflow it may be blank.
            if(!request.WorkflowEnabled && string.IsNullOrWhiteSpace(request.OrderProcessingStatus))
            {
                throw new EmptyArgumentException(nameof(request.OrderProcessingStatus));
            }
            // Only reject and cancel need a reason and comment; these feed the analysis entries
            // and the event texts.
            if (request.Status == AuthorisedStatus)
            {
                return;
            } 
            if(request.Reason == null)
            {
                throw new EmptyArgumentException(nameof(request.Reason));
            }
            if (string.IsNullOrWhiteSpace(request.Comment))
            {
                throw new EmptyArgumentException(nameof(request.Comment));
            }
        }
        private void ValidateAccountingRequest(AuthorisationRequest request)
        {
            ValidateRequest(request);
            // The document must appear in RestrictedAccountingDocuments from the base class; an id
            // outside that set is reported as not found.
            var document = RestrictedAccountingDocuments().AsQueryable().FirstOrDefault(d => d.Id == request.Id);
            if (document == null)
            {
                throw new FrameworkException($"Unable to locate document with id: {request.Id}");
            }
        }
        private void ValidatePurchaseRequest(AuthorisationRequest request)
        {
            ValidateRequest(request);
            var document = RestrictedPurchasingDocuments().AsQueryable().FirstOrDefault(d => d.Id == request.Id);
            if (document == null)
            {
                throw new FrameworkException($"Unable to locate document with id: {request.Id}");
            }
            
            // Self-approval is checked only on the purchasing paths; accounting requests skip it.
            SelfApprovalCheck(request, document);
        }

        private int ResolvePurchasingDocumentId(AuthorisationRequest request)
        {
            ValidateRequest(request);
            // The detail lookup itself is unrestricted, but its document must be in the restricted
            // purchasing list, so a line on a document outside it fails as not found.
            var detailLine = DataContext.PurchasingDetailLines.AsQueryable().FirstOrDefault(dl => dl.Id == request.Id);
            if (detailLine == null)
            {
                throw new FrameworkException($"Unable to locate detail with id: {request.Id}");
            }
            var document = RestrictedPurchasingDocuments().AsQueryable().FirstOrDefault(d => d.Id == detailLine.DocumentId);
            
            if (document == null)
            {
                throw new FrameworkException($"Unable to locate document {detailLine.DocumentType}{detailLine.DocumentNumber}");
            }
            
            SelfApprovalCheck(request, document);
            
            return document.Id;
        }

        private void SelfApprovalCheck(AuthorisationRequest request, PurchasingDocument document)
        {
            // Self-approval is allowed when the setting's value is exactly "Yes"; a missing
            // setting counts as not allowed. Cancellations are never blocked here.
            if (_accountUserfieldValueService.LoadSelfApprovalSetting()?.Value == "Yes" || request.Status == CancelledStatus)
            {
                return;
            }
            // The creator is taken from the document's header-level "ADD" event
            // (DetailReferenceNumber 0); SingleOrDefault throws if more than one such event
            // exists, and with none userId is null.
            var userId = DataContext.PurchasingEvents.AsNoTracking().SingleOrDefault(x =>
                x.DocumentType == document.Type && x.DocumentNumber == document.Number && x.DetailReferenceNumber == 0 &&
                x.Type == "ADD")?.UserId;
                
            // Passes when the session user is not the creator or is in the admin group; only a
            // non-admin creator reaches the throw.
            if (MelretixNetSession.UserId != userId || MelretixNetSession.UserIsInAdminGroup)
            {
                return;
            }    

            // Cancellations returned above, so the status here is authorised or rejected.
            throw new FrameworkException($"{(request.Status == AuthorisedStatus ? "Approving" : "Rejecting")} a document you created is restricted by your administrator.");
        }
         
        /// <summary>
        /// Shared body for whole-document accept, reject and cancel: the first delegate decides
        /// eligibility and the second changes each line. The line action also sets
        /// request.UpdateDocumentRequired, so its value comes from the last line acted on.
        /// </summary>
        private DocumentAuthorisationResult AuthorisePurchasingDocument(AuthorisationRequest request, Func<IPSFNetDataItem, bool> canAuthoriseDetailMethod, Action<AuthorisationRequest, IPSFNetDataItem> detailAuthorisationMethod)
        {
            var documentId = request.Id;
            IPSFNetDataItem document = BusinessObject.Document(documentId);

            if(document == null || document.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to find the document associated with this request.");
            }
           
            //Authorise Details
            var blockedCount = 0;
            var details = document.AssocList(DataTypes.PDetail);

            foreach (IPSFNetDataItem detailLine in details)
            {
                if (!canAuthoriseDetailMethod.Invoke(detailLine))
                {
                    blockedCount++;
                    continue;
                }
                detailAuthorisationMethod.Invoke(request, detailLine);
            }
            
            // Throws when no line passed the check, including a document with no lines.
            if(blockedCount == details.Count)
            {
                throw new FrameworkException("The current user is not allowed to authorise any detail lines for the specified document.");
            }
            if (request.UpdateDocumentRequired)
            {
                // The header status is derived from all lines after the changes; see
                // UpdateDocument.
                UpdateDocument(document, request.OrderProcessingStatus);
            }

            // The amount is recalculated on every call after the markers change, so newly rejected
            // or cancelled lines drop out of the total.
            SetDocumentTotalCost(document, details);
          
            MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(document);
            EnsureBusinessObjectSuccess(status);

            // Queued events are written only after EnsureBusinessObjectSuccess returns, through a
            // separate SaveChanges on the data context.
            SaveEvents(request);

            return CreateAuthorisationResult(document);
        }

        /// <summary>
        /// Single-line variant: the line is found by ItemGUID equal to request.Id within the
        /// document's details, and an ineligible line throws instead of being counted.
        /// </summary>
        private DocumentAuthorisationResult AuthorisePurchasingDetail(AuthorisationRequest request, int documentId, Func<IPSFNetDataItem, bool> canAuthoriseDetailMethod, Action<AuthorisationRequest, IPSFNetDataItem> detailAuthorisationMethod)
        {
            IPSFNetDataItem document = BusinessObject.Document(documentId);

            if(document == null || document.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to find the document associated with this request.");
            }

            IPSFNetDataList details = document.AssocList(DataTypes.PDetail);
            IPSFNetDataItem detailLine = details.FindItem((int)PSFCI_Detail.FieldIndices.ItemGUID, request.Id);

            if (detailLine == null || detailLine.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to find the detail associated with this request");
            }

            if (!canAuthoriseDetailMethod.Invoke(detailLine))
            {
                throw new FrameworkException("The current user is not allowed to authorise this detail line");
            }

            detailAuthorisationMethod.Invoke(request, detailLine);

            if (request.UpdateDocumentRequired)
            {
                UpdateDocument(document, request.OrderProcessingStatus);
            }

            // The total still covers every line of the document, not only the one changed.
            SetDocumentTotalCost(document, details);
          
            MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(document);
            EnsureBusinessObjectSuccess(status);

            SaveEvents(request);

            return CreateAuthorisationResult(document);
        }

        private void SetDocumentTotalCost(IPSFNetDataItem document, IPSFNetDataList details)
        {
            var documentTotalCost = decimal.Zero;
            foreach (IPSFNetDataItem detailLine in details)
            {
                // Rejected and cancelled lines are left out, so the total covers only lines that
                // are still live or authorised.
                var authUser = CUtils.VarAsStr(detailLine.Value((int)PSFCI_Detail.FieldIndices.AuthUser));
                if (authUser == AuthUserFromStatus(RejectedStatus) || authUser == AuthUserFromStatus(CancelledStatus))
                {
                    continue;
                }

                // Field 45 is applied as a percentage of field 19. Example: 100 and 20 add 100 +
                // 100 × 20 / 100 = 120; a rejected line adds nothing whatever its values.
                var lineCost = CUtils.VarAsDecimal(detailLine.Value(19));
                var lineVat = lineCost * (CUtils.VarAsDecimal(detailLine.Value(45)) / 100);
                documentTotalCost = documentTotalCost + (lineCost + lineVat);
            }
            Log.Debug($"Setting the document amount to: {documentTotalCost}");
            document.SetValue((int)PSFCI_Document.FieldIndices.Amount, documentTotalCost);
        }
        private void ApplyPostingOptions()
        {
            // These relax date and period checks on saves made by this instance, except posting
            // into a closed period, which stays disallowed.
            BusinessObject.Options.CheckAllDates = false;
            BusinessObject.Options.AllowPostToClosedPeriod = false;
            BusinessObject.Options.IgnoreTaxDates = true;
            BusinessObject.Options.AllowAfterPeriodEnd = true;
            BusinessObject.Options.AllowBeforeOldDays = true;
            BusinessObject.Options.AllowBeforePeriodStart = true;
            BusinessObject.Options.PreserveInputDate = true;
        }

        /// <summary>
        /// Copies each line's nominal OrdProcStat into the line's Status field; the nominal
        /// business object is disposed after the loop.
        /// </summary>
        private void UpdateDetailStatuses(IPSFNetDataItem document)
        {
            using (var nominalBo = new PSFBO_Nominals_Base())
            {
                nominalBo.SetSession(MelretixNetSession);

                IPSFNetDataList details = document.AssocList(DataTypes.PDetail);

                foreach (IPSFNetDataItem detail in details)
                {
                    string nominalCode = CUtils.DataValueAsStr(detail, (int)PSFCI_Detail.FieldIndices.DAcNominal);

                    IPSFNetDataItem nominal = nominalBo.Nominal(nominalCode);
                    // One unresolved nominal code aborts the whole acceptance before UpdateData.
                    if (nominal == null || nominal.State != DataStates.Existing)
                    {
                        throw new FrameworkException("Unable to resolve nominal  '" + nominalCode + "'.");
                    }

                    string nominalStatus = CUtils.DataValueAsStr(nominal, (int)PSFCI_Nominal.FieldIndices.OrdProcStat);
                    detail.SetValue((int)PSFCI_Detail.FieldIndices.Status, nominalStatus);
                }
            }
        }

        private void AcceptPurchasingDetailLine(AuthorisationRequest request, IPSFNetDataItem detailLine)
        {
            // Non-workflow acceptance changes the line's processing status, so the header must be
            // recomputed; under workflow only the AuthUser marker changes.
            request.UpdateDocumentRequired = !request.WorkflowEnabled;
            var authUser = AuthUserFromStatus(AuthorisedStatus);

            detailLine.SetValue((int)PSFCI_Detail.FieldIndices.AuthUser, authUser);
            // Splits under the line get the same marker as the line.
            CascadeAuthUserToSplits(detailLine, authUser);

            if (request.WorkflowEnabled)
            {
                return;
            }
            detailLine.SetValue((int)PSFCI_Detail.FieldIndices.OrdProcStat, request.OrderProcessingStatus);
        }

        private void RejectPurchasingDetailLine(AuthorisationRequest request, IPSFNetDataItem detailLine)
        {
            request.UpdateDocumentRequired = !request.WorkflowEnabled;
            // Runs before this line is touched, so a missing rejection userfield, or one outside
            // the global purchasing set, throws before the rejection is recorded or an event is
            // queued.
            VerifyDetailAnalysisSetup();
            
            var authUser = AuthUserFromStatus(RejectedStatus);
            detailLine.SetValue((int)PSFCI_Detail.FieldIndices.AuthUser, authUser);
            CascadeAuthUserToSplits(detailLine, authUser);

            // Under workflow OrdProcStat is left alone and only the AuthUser marker records the
            // rejection.
            if (!request.WorkflowEnabled)
            {
                detailLine.SetValue((int)PSFCI_Detail.FieldIndices.OrdProcStat, RejectedStatus);
            }
            AddDetailAnalysis(detailLine, request);

            AddEvent(RejectedStatus, request, detailLine);
        }

        private void CancelPurchasingDetailLine(AuthorisationRequest request, IPSFNetDataItem detailLine)
        {
            // Cancellation always changes OrdProcStat, so the header is always recomputed.
            request.UpdateDocumentRequired = true;
            VerifyDetailAnalysisSetup();
            var documentType = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.DocType);
            if (documentType == "INV")
            {
                throw new FrameworkException("Unable to cancel details for the INV document type.");
            }

            var detailStatus = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.OrdProcStat);
            if (detailStatus == WriteOffStatus)
            {
                throw new FrameworkException("Unable to cancel detail as it has been written off.");
            }

            // A line with child detail lines has been progressed and cannot be cancelled.
            if (detailLine.AssocList(DataTypes.PDetail).Count > 0)
            {
                throw new FrameworkException("Unable to cancel detail as it has been progressed.");
            }
            var authUser = AuthUserFromStatus(CancelledStatus);
            detailLine.SetValue((int)PSFCI_Detail.FieldIndices.AuthUser, authUser);
            CascadeAuthUserToSplits(detailLine, authUser);
            detailLine.SetValue((int)PSFCI_Detail.FieldIndices.OrdProcStat, CancelledStatus);

            AddDetailAnalysis(detailLine, request);
            AddEvent(CancelledStatus, request, detailLine);

            // GREFNUM is later matched against TargetReferenceNumber in RemoveBackwardLinks, and
            // PROCDETREF is passed to DetailList in UpdateSourceDetailStatus.
            var referenceNumber = CUtils.DataValueAsInt(detailLine, (int)PSFCI_Detail.FieldIndices.GREFNUM);
            var sourceId = CUtils.DataValueAsInt(detailLine, (int)PSFCI_Detail.FieldIndices.PROCDETREF);

            request.ReferenceNumbers.Add(referenceNumber);
            request.SourceIds.Add(sourceId);
        }

        private void VerifyDetailAnalysisSetup()
        {
            if (RejectionReasonAnalysisFieldId == 0)
            {
                throw new FrameworkException("The rejection reason userfield is missing");
            }
            if (RejectionCommentAnalysisFieldId == 0)
            {
                throw new FrameworkException("The rejection comment userfield is missing");
            }

            using (var miscBo = new PSFBO_Misc_Base())
            {
                miscBo.SetSession(MelretixNetSession);
                if (!miscBo.UserfieldIsInSet(RejectionReasonAnalysisFieldId).HasFlag(PSFBO_Misc_Base.UserfieldSetMembership.GlobalPurchasingSet))
                {
                    throw new FrameworkException("The rejection reason userfield is not in the global purchasing set.");
                }

                if (!miscBo.UserfieldIsInSet(RejectionCommentAnalysisFieldId).HasFlag(PSFBO_Misc_Base.UserfieldSetMembership.GlobalPurchasingSet))
                {
                    throw new FrameworkException("The rejection comment userfield is not in the global purchasing set.");
                }
            }
        }

        /// <summary>
        /// Updates the reason and comment entries if the line already has them (matched by
        /// userfield id), or adds new ones, so a repeated rejection overwrites rather than
        /// duplicates. The reason's Code is stored here, while the event keeps its Title.
        /// </summary>
        private void AddDetailAnalysis(IPSFNetDataItem detailLine, AuthorisationRequest request)
        {
            IPSFNetDataList analyses = detailLine.AssocList(DataTypes.AnalysisCode);
            IPSFNetDataItem analysis = analyses.FindItem((int)PSFCI_Analysis.FieldIndices.UserfieldID, RejectionReasonAnalysisFieldId) ?? analyses.AddNew();
            analysis.SetValue((int)PSFCI_Analysis.FieldIndices.UserfieldID, RejectionReasonAnalysisFieldId);
            analysis.SetValue((int)PSFCI_Analysis.FieldIndices.AnalysisValue, request.Reason.Code);

            IPSFNetDataItem commentAnalysis = analyses.FindItem((int)PSFCI_Analysis.FieldIndices.UserfieldID, RejectionCommentAnalysisFieldId) ?? analyses.AddNew();
            commentAnalysis.SetValue((int)PSFCI_Analysis.FieldIndices.UserfieldID, RejectionCommentAnalysisFieldId);
            commentAnalysis.SetValue((int)PSFCI_Analysis.FieldIndices.AnalysisValue, request.Comment);
        }

        private void CascadeAuthUserToSplits(IPSFNetDataItem detailLine, string authUser)
        {
            foreach (IPSFNetDataItem split in detailLine.AssocList(DataTypes.DSplit))
            {
                split.SetValue((int)PSFCI_DSplit.FieldIndices.AuthUser, authUser);
            }
        }

        /// <summary>
        /// Access needs a DocumentStatusRoles row for the session user group, this document type
        /// and the CANCELLED status with ViewDocument "A" and AllowAllocation "Y".
        /// </summary>
        private bool CanAccessCancelledStatus(string documentType)
        {
            if (_cancelledAccessByDocumentType.ContainsKey(documentType))
            {
                return _cancelledAccessByDocumentType[documentType];
            }

            var cancelledRole = DataContext.DocumentStatusRoles.AsQueryable().FirstOrDefault(r => r.UserGroup == MelretixNetSession.UserGroup && r.DocumentType == documentType && r.OrderProcessingStatus == CancelledStatus
                                                                             && r.ViewDocument == "A" && r.AllowAllocation == "Y");
            // Negative results are cached too, so a role granted later takes effect only in a new
            // instance.
            _cancelledAccessByDocumentType.Add(documentType, cancelledRole != null);

            return _cancelledAccessByDocumentType[documentType];
        }

        /// <summary>
        /// Queues an "AUTH" event with the event type in Data1 and the reason title and comment cut
        /// to 60 characters; SaveEvents writes it after the document update.
        /// </summary>
        private void AddEvent(string eventType, AuthorisationRequest request, IPSFNetDataItem detailLine)
        {
            var e = new PurchasingEvent
            {
                DocumentType = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.DocType),
                DocumentNumber = CUtils.DataValueAsInt(detailLine, (int)PSFCI_Detail.FieldIndices.OrderNo),
                DetailReferenceNumber = CUtils.DataValueAsInt(detailLine, (int)PSFCI_Detail.FieldIndices.GREFNUM, 0),
                UserId = MelretixNetSession.UserId,
                Type = "AUTH",
                Data1 = eventType,
                Data2 = request.Reason.Title.Truncate(60),
                Data3 = request.Comment.Truncate(60)
            };

            request.Events.Add(e);
        }

        private void SaveEvents(AuthorisationRequest request)
        {
            // A null or empty list means nothing to save, as after acceptance, which queues no
            // events.
            if (request.Events == null || !request.Events.Any())
            {
                return;
            }
            foreach (var e in request.Events)
            {
                // Events are stamped with local time when saved, not when queued.
                e.Date = DateTime.Now;
                DataContext.PurchasingEvents.Add(e);
            }
            // One SaveChanges writes all queued events together.
            DataContext.SaveChanges();
        }

        private void RemoveBackwardLinks(AuthorisationRequest request)
        {
            if(request.ReferenceNumbers == null || !request.ReferenceNumbers.Any())
            {
                return;
            }
            // Removes every link whose target reference number belongs to a cancelled line, in one
            // SaveChanges.
            var links = DataContext.PurchasingDetailLinks.AsQueryable().Where(l => request.ReferenceNumbers.Contains(l.TargetReferenceNumber));
            foreach(var link in links)
            {
                DataContext.PurchasingDetailLinks.Remove(link);
            }
            DataContext.SaveChanges();
        }

        private void UpdateSourceDetailStatus(AuthorisationRequest request)
        {
            Log.Debug("Updating source details status");
            // Both a backwards status and at least one source id are needed; either one missing
            // skips the update with a debug message.
            if (string.IsNullOrWhiteSpace(request.BackwardsProcessingStatus))
            {
                Log.Debug("Not updating source details as no backwards processing status was provided");
                return;
            }
            if(!request.SourceIds.Any())
            {
                Log.Debug("No source details to update.");
                return;
            }

            // Gathers the source documents so each is saved once, even when several cancelled
            // lines came from the same one.
            var documents = new PSFCL_Documents {Session = MelretixNetSession};
            documents.Key = "1=0";
            
            // Example: SourceIds 12 and 15 give "12,15" for DetailList.
            var ids = string.Join(",", request.SourceIds);
            Log.Debug($"Ids: {ids}");
            foreach (IPSFNetDataItem detailLine in BusinessObject.DetailList(ids))
            {
                // Source lines already at the backwards status are skipped, and a document whose
                // lines are all skipped is never gathered or saved.
                if (CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.OrdProcStat) == request.BackwardsProcessingStatus)
                {
                    continue;
                }
                var detailId = CUtils.DataValueAsStr(detailLine, (int) PSFCI_Detail.FieldIndices.ItemGUID);
                var documentId = CUtils.DataValueAsInt(detailLine, (int) PSFCI_Detail.FieldIndices.GUID);
                // Looks for the line's document among those already gathered by matching its ID to
                // the line's GUID field; on a miss the line's Order item is appended.
                var sourceDocument = documents.FindItem((int)PSFCI_Document.FieldIndices.ID, documentId);
                if (sourceDocument == null)
                {
                    sourceDocument = detailLine.AssocItem(DataTypes.Order);
                    documents.Append(sourceDocument);

                    var documentType = CUtils.DataValueAsStr(sourceDocument, (int)PSFCI_Document.FieldIndices.DocType);
                    var documentNumber = CUtils.DataValueAsStr(sourceDocument, (int)PSFCI_Document.FieldIndices.OrderNo);
                    Log.Debug($"Adding document: {documentType}{documentNumber} for updating.");
                }
                // The status is set on the line as found in the gathered document's own detail
                // list, so the change is saved with that document.
                IPSFNetDataItem sourceDetail = sourceDocument.AssocList(DataTypes.PDetail).FindItem((int)PSFCI_Detail.FieldIndices.ItemGUID, detailId);                
                Log.Debug($"Setting order processing status for detail with id: {detailId} to: {request.BackwardsProcessingStatus}");
                sourceDetail.SetValue((int)PSFCI_Detail.FieldIndices.OrdProcStat, request.BackwardsProcessingStatus);
            }
            if(documents.Count > 0)
            {
                foreach (IPSFNetDataItem sourceDocument in documents)
                {
                    // Each source document's header status is recomputed with the backwards status
                    // before one UpdateData saves all of them.
                    UpdateDocument(sourceDocument, request.BackwardsProcessingStatus);
                }
                MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(documents);
                EnsureBusinessObjectSuccess(status);
            }
        }

        /// <summary>
        /// Derives the header's OrderProcStatus, AuthUser and Status from all its lines, and does
        /// nothing if the detail list is unmodified.
        /// </summary>
        private void UpdateDocument(IPSFNetDataItem document, string processingStatus)
        {
            var details = document.AssocList(DataTypes.PDetail);
            if (!details.Modified)
            {
                return;
            }

            var allAuthUsers = new List<string>();
            var allProcessingStatus = new List<string>();

            foreach (IPSFNetDataItem detail in details)
            {
                var orderProcessingStatus = CUtils.DataValueAsStr(detail, (int)PSFCI_Detail.FieldIndices.OrdProcStat, string.Empty);
                var authUser = CUtils.DataValueAsStr(detail, (int)PSFCI_Detail.FieldIndices.AuthUser, string.Empty);
                allAuthUsers.Add(authUser);
                allProcessingStatus.Add(orderProcessingStatus);
            }

            // Some line still holds a user id or group instead of a marker, so authorisation is
            // unfinished. The header becomes MIXED if any line is rejected, cancelled or written
            // off; otherwise only OrderProcStatus becomes PARTIAL. Example: one "*AUTHORISED*"
            // line and one line still holding a group name gives PARTIAL.
            if (!allAuthUsers.All(a => ValidAuthUsers.Contains(a)))
            {
                if (allProcessingStatus.Any(s => s == RejectedStatus || s == CancelledStatus || s == WriteOffStatus))
                {
                    document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, MixedStatus);
                    document.SetValue((int)PSFCI_Document.FieldIndices.AuthUser, AuthUserFromStatus(MixedStatus));
                    document.SetValue((int)PSFCI_Document.FieldIndices.Status, MixedStatus);
                }
                else
                {
                    document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, PartialStatus);
                }
                return;
            }

            // All lines carry markers here. Example: "*AUTHORISED*" plus "*REJECTED*" matches none
            // of the uniform cases and falls to MIXED.
            if (allAuthUsers.All(a => a == AuthUserFromStatus(AuthorisedStatus)))
            {
                document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, AuthorisedStatus);
                document.SetValue((int)PSFCI_Document.FieldIndices.AuthUser, AuthUserFromStatus(AuthorisedStatus));
                // The header Status takes processingStatus only when all lines share one
                // OrdProcStat; otherwise it keeps its previous value.
                if (allProcessingStatus.GroupBy(status => status).Count() == 1)
                {
                    document.SetValue((int)PSFCI_Document.FieldIndices.Status, processingStatus);
                }

            }
            else if (allAuthUsers.All(a => a == AuthUserFromStatus(RejectedStatus)))
            {
                document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, RejectedStatus);
                document.SetValue((int)PSFCI_Document.FieldIndices.AuthUser, AuthUserFromStatus(RejectedStatus));
                document.SetValue((int)PSFCI_Document.FieldIndices.Status, RejectedStatus);
            }
            else if (allAuthUsers.All(a => a == AuthUserFromStatus(CancelledStatus)))
            {
                document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, CancelledStatus);
                document.SetValue((int)PSFCI_Document.FieldIndices.AuthUser, AuthUserFromStatus(CancelledStatus));
                document.SetValue((int)PSFCI_Document.FieldIndices.Status, CancelledStatus);
            }
            else
            {
                document.SetValue((int)PSFCI_Document.FieldIndices.OrderProcStatus, MixedStatus);
                document.SetValue((int)PSFCI_Document.FieldIndices.AuthUser, AuthUserFromStatus(MixedStatus));
                document.SetValue((int)PSFCI_Document.FieldIndices.Status, MixedStatus);
            }
        }

        /// <summary>
        /// Acts only when the document's year code, upper-cased, equals the register period's Year;
        /// other documents are left unchanged.
        /// </summary>
        private void MoveDocumentFromRegister(IPSFNetDataItem document)
        {
            var periodBo = new PSFBO_Periods();
            periodBo.SetSession(MelretixNetSession);
            IPSFNetDataItem registerPeriod = periodBo.RegisterPeriod();

            var documentYearCode = CUtils.DataValueAsStr(document, (int)PSFCI_Document.FieldIndices.Year);
            if (!documentYearCode.ToUpperInvariant().Equals(registerPeriod.Value((int)PSFCI_Period.FieldIndices.Year)))
            {
                return;
            }
            
            var postingDate = CUtils.DataValueAsDate(document, (int)PSFCI_Document.FieldIndices.InputDate);

            IPSFNetDataItem latestPeriod;
            using (var boPeriod = new PSFBO_Periods_Base())
            {
                boPeriod.SetSession(MelretixNetSession);
                // The latest period for the document's input date supplies the new Year and
                // Period.
                latestPeriod = boPeriod.LatestPeriod(postingDate, true);
            }

            if (latestPeriod == null || latestPeriod.State != DataStates.Existing)
            {
                throw new FrameworkException("Unable to move document from register. Cannot resolve open period for current user.");
            }

            document.SetValue((int)PSFCI_Document.FieldIndices.Year, CUtils.DataValueAsStr(latestPeriod, (int)PSFCI_Period.FieldIndices.Year));
            document.SetValue((int)PSFCI_Document.FieldIndices.Period, CUtils.DataValueAsStr(latestPeriod, (int)PSFCI_Period.FieldIndices.ID));
        }

        private DocumentAuthorisationResult CreateAuthorisationResult(IPSFNetDataItem document)
        {
            // Loads every status code and title on each call; ToDictionary throws if two statuses
            // share a code, and an unknown code leaves the title null.
            var statusDictionary = DataContext.DocumentStatuses.AsQueryable().ToDictionary(s => s.Code, s => s.Title);

            // The header's result status is read from its Status field, while each line's is read
            // from OrdProcStat.
            var orderProcessingStatus = CUtils.DataValueAsStr(document, (int)PSFCI_Document.FieldIndices.Status);
            statusDictionary.TryGetValue(orderProcessingStatus, out var processingTitle);

            var result = new DocumentAuthorisationResult
            {
                Id = CUtils.DataValueAsInt(document, (int)PSFCI_Document.FieldIndices.ID),
                OrderProcessingStatus = orderProcessingStatus,
                ProcessingStatusTitle = processingTitle,
                AuthorisationUserId = CUtils.DataValueAsStr(document, (int)PSFCI_Document.FieldIndices.AuthUser),
                YearCode = CUtils.DataValueAsStr(document, (int)PSFCI_Document.FieldIndices.Year),
                PeriodCode = CUtils.DataValueAsStr(document, (int)PSFCI_Document.FieldIndices.Period)
            };
            var details = document.AssocList(DataTypes.PDetail);
            foreach (IPSFNetDataItem detail in details)
            {
                orderProcessingStatus = CUtils.DataValueAsStr(detail, (int)PSFCI_Detail.FieldIndices.OrdProcStat);
                statusDictionary.TryGetValue(orderProcessingStatus, out processingTitle);
                var detailResult = new DetailAuthorisationResult
                {
                    Id = CUtils.DataValueAsInt(detail, (int)PSFCI_Detail.FieldIndices.ItemGUID),
                    OrderProcessingStatus = orderProcessingStatus,
                    ProcessingStatusTitle = processingTitle,
                    AuthorisationUserId = CUtils.DataValueAsStr(detail, (int)PSFCI_Detail.FieldIndices.AuthUser)
                };
                result.Details.Add(detailResult);

            }
            return result;
        }

        /// <summary>
        /// The four markers a finished line or header may carry; UpdateDocument treats any other
        /// AuthUser value as a pending authoriser.
        /// </summary>
        private static readonly string[] ValidAuthUsers = { AuthUserFromStatus(AuthorisedStatus), AuthUserFromStatus(RejectedStatus), AuthUserFromStatus(CancelledStatus), AuthUserFromStatus(MixedStatus) };

        /// <summary>
        /// Wraps a status in asterisks, e.g. "REJECTED" becomes "*REJECTED*".
        /// </summary>
        private static string AuthUserFromStatus(string status)
        {
            return $"*{status}*";
        }

        /// <summary>
        /// True only while the line's AuthUser equals the session user id or user group, meaning
        /// the line is waiting for this user.
        /// </summary>
        private bool CanAcceptDetail(IPSFNetDataItem detailLine)
        {
            var authUser = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.AuthUser);
            return authUser == MelretixNetSession.UserId || authUser == MelretixNetSession.UserGroup;
        }

        private bool CanRejectDetail(IPSFNetDataItem detailLine)
        {
            var authUser = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.AuthUser);
            return authUser == MelretixNetSession.UserId || authUser == MelretixNetSession.UserGroup;
        }

        /// <summary>
        /// Cancellation ignores the line's AuthUser and depends only on the group's role for the
        /// line's document type.
        /// </summary>
        private bool CanCancelDetail(IPSFNetDataItem detailLine)
        {
            var documentType = CUtils.DataValueAsStr(detailLine, (int)PSFCI_Detail.FieldIndices.DocType);
            return CanAccessCancelledStatus(documentType);
        }

        private int LookupUserfieldId(string userfieldTitle)
        {
            // Returns 0 when no userfield has the title, which VerifyDetailAnalysisSetup treats as
            // missing.
            return DataContext.UserfieldDefinitions.AsQueryable().FirstOrDefault(u => u.Title == userfieldTitle)?.Id ?? 0;
        }
    }
}

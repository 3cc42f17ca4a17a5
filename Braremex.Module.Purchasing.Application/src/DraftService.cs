/*
 * Stores at most one purchasing draft per document type for the current user, all kept together in
 * a single module setting that each call reads, changes and writes back whole. Loading a draft
 * hands it back once and clears it from the setting. Before that, it drops detail lines whose
 * stored line was cancelled or fully progressed and flags the draft. Only the four listed document
 * types are accepted by Load and Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common;
using Braremex.Data.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using Newtonsoft.Json;

namespace Braremex.Module.Purchasing.Application
{
    public class DraftService : IDraftService
    {
        private readonly IModuleSettingService _moduleSettingService;
        private readonly IStandardDataContext _standardDataContext;
        private const string ModuleName = "purchasing";
        private const string SettingName = "purchasing-drafts";

        public DraftService(IModuleSettingService moduleSettingService, IStandardDataContext standardDataContext)
        {
            _moduleSettingService = moduleSettingService ?? throw new ArgumentNullException(nameof(moduleSettingService));
            _standardDataContext = standardDataContext ?? throw new ArgumentNullException(nameof(standardDataContext));
        }

        public PurchasingDraft Load(string documentType)
        {
            if (!AllowedDocumentTypes.Contains(documentType))
            {
                throw new FrameworkException("Document type provided is invalid");
            }

            PurchasingDraftCollection purchasingDraftCollection = new PurchasingDraftCollection();

            // The try and finally ensure the requested draft's slot is cleared and saved whether
            // the line checks succeed or throw.
            try
            {
                purchasingDraftCollection = _moduleSettingService.LoadSettingForCurrentUser<PurchasingDraftCollection>(new LoadModuleSettingRequest
                {
                    ModuleName = ModuleName,
                    SettingName = SettingName
                });

                PurchasingDraft purchasingDraft = purchasingDraftCollection?[documentType];

                // Each stored line is an untyped object that is re-serialised to text to read its
                // Id, and lines with Id 0 are left untouched. ToList fixes the set before any line
                // is removed, so the removal does not disturb the loop.
                foreach (var (line, detail) in (purchasingDraft?.DetailLines ?? new List<object>())
                    .Select(line => (line, JsonConvert.DeserializeObject<DraftDeserialiseModel>(line.ToString()))).Where(x => x.Item2.Id != 0).ToList())
                {
                    var purchasingDetailLine = _standardDataContext.PurchasingDetailLines.AsQueryable().Where(x => x.Id == detail.Id).FirstOrDefault();
                    bool lineComplete        = CheckProgression(purchasingDetailLine);

                    // A line counts as cancelled when its AuthorisationUserId holds the
                    // cancellation marker.
                    if (purchasingDetailLine.AuthorisationUserId == "*CANCELLED*" || lineComplete)
                    {
                        // Remove detail line as it has been cancelled or progressed against and mark the draft to notify the user
                        purchasingDraftCollection?[documentType].DetailLines.Remove(line);
                        purchasingDraft.LinesRemoved = true;
                    }
                }
                // The return value is read before the finally block nulls the slot, so the caller
                // still receives the draft.
                return purchasingDraftCollection?[documentType];
            }
            finally
            {
                if (purchasingDraftCollection != null)
                {
                    // Remove draft once it has been loaded
                    purchasingDraftCollection[documentType] = null;

                    SaveCollection(purchasingDraftCollection);
                }
            }
        }

        public void Save(PurchasingDraft purchasingDraft)
        {
            if (purchasingDraft == null)
            {
                throw new ArgumentNullException(nameof(purchasingDraft));
            }

            var purchasingDraftCollection = _moduleSettingService.LoadSettingForCurrentUser<PurchasingDraftCollection>(new LoadModuleSettingRequest
            {
                ModuleName = ModuleName,
                SettingName = SettingName
            }) ?? new PurchasingDraftCollection();

            // Assigning by Type replaces any draft already held for that document type.
            purchasingDraftCollection[purchasingDraft.Type] = purchasingDraft;

            SaveCollection(purchasingDraftCollection);
        }

        public void Delete(string documentType)
        {
            if (string.IsNullOrEmpty(documentType))
            {
                throw new ArgumentNullException(nameof(documentType));
            }

            if (!AllowedDocumentTypes.Contains(documentType))
            {
                throw new FrameworkException($"Document type '{documentType}' is invalid");
            }

            var purchasingDraftCollection = _moduleSettingService.LoadSettingForCurrentUser<PurchasingDraftCollection>(new LoadModuleSettingRequest
            {
                ModuleName = ModuleName,
                SettingName = SettingName
            });

            // A missing setting means there is nothing to delete from, and this is raised as an
            // error rather than ignored.
            if (purchasingDraftCollection == null)
            {
                throw new FrameworkException("Settings are not configured");
            }

            purchasingDraftCollection[documentType] = null;

            SaveCollection(purchasingDraftCollection);
        }

        /// <summary>
        /// Writes the whole collection back under the same module and setting names used for
        /// reading.
        /// </summary>
        private void SaveCollection(PurchasingDraftCollection purchasingDraftCollection)
        {
            _moduleSettingService.SaveSettingForCurrentUser(new SaveModuleSettingRequest
            {
                ModuleName = ModuleName,
                SettingName = SettingName,
                Value = purchasingDraftCollection
            });
        }

        private bool CheckProgression(Braremex.Domain.Accounting.PurchasingDetailLine line)
        {
            // Sums the quantities of all link rows whose source reference matches this line's
            // reference. Example: a line of 10 with links of 4 and 6 sums to 10 and is complete,
            // while with only 4 it is not. A null sum compares as false.
            decimal? linksSum = _standardDataContext.PurchasingDetailLinks.AsQueryable().Where(x => x.SourceReferenceNumber == line.ReferenceNumber).Sum(x => x.Quantity);

            return linksSum >= line.Quantity;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "req" or a null type is rejected.
        /// </summary>
        private static readonly string[] AllowedDocumentTypes =
        {
            "REQ",
            "PORD",
            "GRN",
            "INV"
        };

        public void Dispose()
        {
            _moduleSettingService?.Dispose();
        }
    }
}

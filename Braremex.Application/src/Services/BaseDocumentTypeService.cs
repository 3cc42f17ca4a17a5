/*
 * Adds, updates, deletes and validates document types through a document business object, and
 * reads per-type settings: whether a type is in use, has a template or is committed, its numbering
 * sequence and its sign reversal. Add, Update and Validate copy the entity onto a business-object
 * item with PopulateNetDataItemProperties. The item then goes to UpdateData or ValidateData. For
 * writes, the result is passed to EnsureBusinessObjectSuccess before the item is converted back to
 * the entity type. Update and Delete first fetch the stored item by code and accept it only when
 * its State is Normal. The async methods run the blocking business-object calls inside Task.Run,
 * while Delete and the query methods run on the caller's thread.
 */
namespace Braremex.Application.Services
{
    using System;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;

    using Braremex.Application.Common.Accounting;
    using Braremex.Data.Common;
    using Braremex.Domain;
    using Braremex.Domain.Accounting;
    using Braremex.Domain.Common;
    using Braremex.Domain.Exceptions;

    using MELRETIXNetObjects;

    /// <summary>
    /// Service for Document Types
    /// </summary>
    public abstract class BaseDocumentTypeService<TEntityImplementation> :
            DataItemSecurityBaseService<TEntityImplementation, PSFCI_DocumentType.FieldIndices, IPSFBO_Documents>,
            IBaseDocumentTypeService
        where TEntityImplementation : class, IDocumentType, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDocumentTypeService{TEntityImplementation}"/> class.
        /// </summary>
        /// <param name="melretixNetSession"><see cref="IPSFSession"/> instance.</param>
        /// <param name="businessObject"><see cref="IPSFBO_Documents"/> instance.</param>
        /// <param name="parameterService">Parameter service instance.</param>
        /// <param name="dataContext">Data context instance.</param>
        protected BaseDocumentTypeService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
        }

        /// <summary>
        /// Add a new document type.
        /// </summary>
        /// <param name="documentType">Document type to be added.</param>
        /// <returns>Added document type.</returns>
        public async Task<TEntityImplementation> Add(TEntityImplementation documentType)
        {
            // Because the method is async, this exception is stored in the returned task and
            // surfaces when the caller awaits it, not at the moment of the call.
            if (documentType == null)
            {
                throw new ArgumentNullException("documentType");
            }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new document type");
                // A new item is built rather than fetched, so UpdateData receives an item that has
                // not been loaded from storage, filled only from the supplied entity.
                var item = new PSFCI_DocumentType();
                this.PopulateNetDataItemProperties(item, documentType);
                var result = BusinessObject.UpdateData(item);
                // The entity returned below is converted from the same item passed to UpdateData,
                // so it carries whatever values that item holds after the save and this check.
                this.EnsureBusinessObjectSuccess(result);

                return this.ConvertFromNetDataItem<TEntityImplementation>(item);
            });
        }

        /// <summary>
        /// Update an existing document type.
        /// </summary>
        /// <param name="documentType">Document type to be updated.</param>
        /// <returns>Updated document type.</returns>
        public async Task<TEntityImplementation> Update(TEntityImplementation documentType)
        {
            if (documentType == null)
            {
                throw new ArgumentNullException("documentType");
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing document type");
                // The stored item is found by Code alone; every other property from documentType
                // is then copied over it before saving.
                var item = BusinessObject.DocType(documentType.Code);

                // A null lookup and an item in any State other than Normal are treated alike, and
                // both raise the same "could not be found" error. For code X the message reads:
                // The document type 'X' could not be found.
                if (item == null || item.State != DataStates.Normal)
                {
                    var message = "The document type '" + documentType.Code + "' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                this.PopulateNetDataItemProperties(item, documentType);
                var result = BusinessObject.UpdateData(item);
                this.EnsureBusinessObjectSuccess(result);

                return this.ConvertFromNetDataItem<TEntityImplementation>(item);
            });
        }

        /// <summary>
        /// Delete a document type.
        /// </summary>
        /// <param name="code">Document type code.</param>
        public void Delete(string code)
        {
            // Null, empty and whitespace-only codes such as " " are all rejected before any
            // lookup.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug("Deleting document type");
            var item = BusinessObject.DocType(code);

            if (item == null || item.State != DataStates.Normal)
            {
                var message = "The document type '" + code + "' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Deletion uses the same UpdateData path as saves: the fetched item is marked deleted
            // and then submitted, and the result is checked the same way.
            item.MarkDeleted();
            var result = BusinessObject.UpdateData(item);
            this.EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Validates document type.
        /// </summary>
        /// <param name="documentType">Document type to be validated.</param>
        /// <returns>A <see cref="ValidationResult"/>.</returns>
        public async Task<ValidationResult> Validate(TEntityImplementation documentType)
        {
            if (documentType == null)
            {
                throw new ArgumentNullException("documentType");
            }

            return await Task.Run(() =>
            {
                // Validation always builds a new item, even for an existing type, so only the
                // supplied values are checked. Unlike Add, the result is not passed to
                // EnsureBusinessObjectSuccess but is turned into a ValidationResult for the
                // caller.
                var item = new PSFCI_DocumentType();
                this.PopulateNetDataItemProperties(item, documentType);
                var result = BusinessObject.ValidateData(item);
                return this.CreateValidationResult(result);
            });
        }

        /// <summary>
        /// Rejects null or blank codes, then returns the business object's in-use report for the
        /// type.
        /// </summary>
        public IsInUse CheckDocumentType(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            Log.Debug("Checking document type: " + documentType);
            return BusinessObject.CheckDocType(documentType);
        }

        public bool HasTemplate(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            Log.Debug("Checking if " + documentType + " has a template");
            return this.BusinessObject.HasTemplate(documentType);
        }

        /// <summary>
        /// Passes string.Empty as the status, which the log message describes as the type's initial
        /// status. The two-argument overload rejects a blank status, so an empty status is
        /// reachable only through this overload.
        /// </summary>
        public bool IsCommitted(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            Log.Debug("Checking if " + documentType + " is committed at its initial status");
            return this.BusinessObject.IsCommitted(documentType, string.Empty);
        }

        public bool IsCommitted(string documentType, string status)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            if (string.IsNullOrWhiteSpace(status))
            {
                throw new EmptyArgumentException("status");
            }

            Log.Debug("Checking if " + documentType + " is committed at status: " + status);
            return this.BusinessObject.IsCommitted(documentType, status);
        }

        /// <summary>
        /// Returns the numbering sequence setting that SeqControl reports for the type code.
        /// </summary>
        public DocumentNumberSequenceType SequenceType(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            Log.Debug("Checking sequence type for document type: " + documentType);

            return this.BusinessObject.SeqControl(documentType);
        }

        /// <summary>
        /// Returns the sign-reversal setting that the business object's SignReversal reports for
        /// the type code.
        /// </summary>
        public SignReversalType SignReversion(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            Log.Debug("Checking sign reversal type for document type: " + documentType);

            return this.BusinessObject.SignReversal(documentType);
        }
    }
}

using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of BaseDocumentService: base for document services: holds the services that document
    /// validation and posting rely on, and leaves subclasses to say which document types they can
    /// create.
    /// </summary>
    public interface IBaseDocumentService : IBusinessObjectServiceBase
    {
        bool CanCreateDocument(string documentType);
        string InitialStatusForType(string documentType);
        bool UserCanPostToNominal(CanPostToNominalRequest request);
        bool UserCanPostToNominalAccount(CanPostToNominalAccountRequest request);
        int NextDocumentNumber(string documentType);
        void MoveDocumentIntoCurrentPeriod(string documentType, int documentNumber);
        void MoveDocumentIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode);
    }
}

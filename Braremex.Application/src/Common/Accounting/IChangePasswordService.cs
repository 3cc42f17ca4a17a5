using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of ChangePasswordService: changes a user's password through the system business object
    /// on the server named by the connection string.
    /// </summary>
    public interface IChangePasswordService
    {
        void ChangePassword(ChangePasswordRequest request);
    }
}

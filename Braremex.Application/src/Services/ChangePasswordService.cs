/*
 * Changes a user's password on the server given by the connection string wrapper. All four request
 * fields must be non-blank, the two new entries must match exactly, and neither may exceed
 * AppConstants.MaximumPasswordLength. The old password is then confirmed by the system business
 * object, and only after that is the new password set.
 */
using System;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;

namespace Braremex.Application.Services
{
    public class ChangePasswordService : IChangePasswordService
    {
        private readonly IConnectionStringWrapper _connectionStringWrapper;
        private readonly IPSFNetSystem _businessObject;

        public ChangePasswordService(IConnectionStringWrapper connectionStringWrapper, IPSFNetSystem businessObject)
        {
            _connectionStringWrapper = connectionStringWrapper ?? throw new ArgumentNullException(nameof(connectionStringWrapper));
            _businessObject = businessObject ?? throw new ArgumentNullException(nameof(businessObject));
        }

        public void ChangePassword(ChangePasswordRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }

            if (string.IsNullOrWhiteSpace(request.UserName)) { throw new EmptyArgumentException("UserName"); }
            if (string.IsNullOrWhiteSpace(request.OldPassword)) { throw new EmptyArgumentException("OldPassword"); }
            if (string.IsNullOrWhiteSpace(request.NewPassword)) { throw new EmptyArgumentException("NewPassword"); }
            if (string.IsNullOrWhiteSpace(request.NewPasswordRepeated)) { throw new EmptyArgumentException("NewPasswordRepeated"); }

            // The ordinal comparison is case-sensitive, so "Secret1" and "secret1" count as
            // different passwords.
            if (string.Compare(request.NewPassword, request.NewPasswordRepeated, StringComparison.Ordinal) != 0) { throw new FrameworkException("The new passwords do not match"); }
            // Both new entries are checked against the maximum length, and the limit appears in
            // the error message.
            if (request.NewPassword.Length > AppConstants.MaximumPasswordLength || request.NewPasswordRepeated.Length > AppConstants.MaximumPasswordLength) { throw new FrameworkException($"The maximum length for a password is {AppConstants.MaximumPasswordLength} characters."); }

            // A result of 0 is treated as a wrong old password; any other value lets the change go
            // ahead.
            if (_businessObject.ValidateUserPassword(_connectionStringWrapper.GetServer(), request.UserName, request.OldPassword) == 0)
            {
                throw new FrameworkException("The specified old password is invalid");
            }

            // Reached only after the old password has been accepted. The two false flags and
            // AppConstants.Magic2 are passed as they stand.
            _businessObject.SetUserPwd(_connectionStringWrapper.GetServer(), request.UserName, request.NewPassword, false, false, AppConstants.Magic2);
        }
    }
}

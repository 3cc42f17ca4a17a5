/*
 * Checks a PurchaseSettings object with FluentValidation. The constructor registers three groups
 * of rules: required sections and values, the decimal-place range, and user-field checks. The
 * user-field checks walk the GoodsReceived and Invoice sections by reflection. They apply the
 * predicate from CheckUserField to each UserFieldSetting they find. The URL and authorisation
 * checks use static predicates passed to Must.
 */
using System;
using System.Linq;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Domain;
using FluentValidation;

namespace Braremex.Module.Purchasing.Application.Validators
{
    public class PurchaseSettingsValidator : AbstractValidator<PurchaseSettings>
    {
        public PurchaseSettingsValidator()
        {
            SetupNotNullRules();
            SetupRangeRules();
            SetupUserFieldRules();
        }

        private void SetupNotNullRules()
        {
            RuleFor(x => x.General)
                .NotNull();
            RuleFor(x => x.General.TaxCodesKeylist)
                .NotNull()
                .NotEmpty();
            RuleFor(x => x.General.DefaultTaxRate)
                .NotNull();
            RuleFor(x => x.General.DiscountMode)
                .NotNull();
            RuleFor(x => x.General.ReportingUrl)
                .Must(ValidateReportingUrl);
            RuleFor(x => x.Requisition)
                .NotNull();
            RuleFor(x => x.Order)
                .NotNull();
            RuleFor(x => x.GoodsReceived)
                .NotNull();
            RuleFor(x => x.Invoice)
                .NotNull();
            // The When guard skips this rule when the Invoice section is absent, so that case is
            // reported once, by the Invoice not-null rule above.
            RuleFor(x => x.Invoice.InvoiceDocument)
                .NotNull()
                .When(x => x.Invoice != null);
            // A barcode URL of 261 or more characters fails, while a null value passes because
            // MaximumLength does not check null strings.
            RuleFor(x => x.Invoice.BarcodeUrl)
                .MaximumLength(260)
                .When(x => x.Invoice != null);
            RuleFor(x => x.WhiteLabels)
                .NotNull();
            RuleFor(x => x.Authorisation)
                .NotNull();
            RuleFor(x => x.Authorisation.AcceptedStatus)
                .NotNull()
                .When(x => x.Authorisation != null);
            RuleFor(x => x.Authorisation)
                .Must(ValidateAuthorisationSettings);
        }

        private void SetupRangeRules()
        {
            // Both bounds are inclusive: values 1 to 4 pass, and 0 or 5 fails.
            RuleFor(x => x.General.DecimalPlaces)
                .GreaterThanOrEqualTo(1)
                .LessThanOrEqualTo(4);
        }

        private void SetupUserFieldRules()
        {
            // The first lambda argument is the whole settings object and is not used. A null
            // section passes here because the not-null rule for that section reports it.
            RuleFor(x => x.GoodsReceived)
                .Must((x, y) => y == null || ValidateUserFieldSettings(y, CheckUserField()));

            RuleFor(x => x.Invoice)
                .Must((x, y) => y == null || ValidateUserFieldSettings(y, CheckUserField()));
        }

        /// <summary>
        /// Returns false at the first setting that fails the predicate. Only property values whose
        /// runtime type is exactly UserFieldSettings are inspected, because the type equality check
        /// skips derived types. Each property of such a value is read as a UserFieldSetting, and
        /// null entries are skipped.
        /// </summary>
        private static bool ValidateUserFieldSettings(IHaveUserFieldSettings userFieldSettings, Func<UserFieldSetting, bool> function)
        {
            foreach (var property in userFieldSettings.GetType().GetProperties())
            {
                var value = property.GetValue(userFieldSettings);

                if (value?.GetType() != typeof(UserFieldSettings))
                    continue;

                foreach (var propertyInfo in value.GetType().GetProperties())
                {
                    var userFieldSetting = (UserFieldSetting) propertyInfo?.GetValue(value);

                    if (userFieldSetting == null)
                        continue;

                    if (!function(userFieldSetting))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null or disabled field passes whatever its contents. An enabled field needs a
        /// non-empty Title and a non-empty Validation.Type. For example, an enabled field with a
        /// Title but a null Validation fails.
        /// </summary>
        private static Func<UserFieldSetting, bool> CheckUserField()
        {
            return userFieldSetting =>
            {
                if (userFieldSetting == null || !userFieldSetting.IsEnabled)
                    return true;

                if (string.IsNullOrEmpty(userFieldSetting.Title))
                    return false;

                if (string.IsNullOrEmpty(userFieldSetting.Validation?.Type))
                    return false;

                return true;
            };
        }

        private static bool ValidateAuthorisationSettings(Authorisation authorisation)
        {
            // Passes when either the Pord or the Req accepted status is non-empty; both empty
            // fails. A missing section or status is left to the not-null rules.
            return authorisation?.AcceptedStatus == null || !string.IsNullOrEmpty(authorisation.AcceptedStatus.Pord) || !string.IsNullOrEmpty(authorisation.AcceptedStatus.Req);
        }

        private static bool ValidateReportingUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return true;

            // Only absolute HTTPS addresses pass, so an http address or a relative path such as
            // reports/daily fails. Null or empty means no URL is set, and it passes above.
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}

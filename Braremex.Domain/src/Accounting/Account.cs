/*
 * Models one ledger account as a single flat object covering its core ledger data, name and
 * address, tax details, bank details, and subcontractor certificate, insurance and retention
 * details. The second constructor builds an instance from five part objects by calling
 * SetMatchingPropertyValues on each of them in a fixed order. Most properties carry a FieldIndex
 * number, and that number does not follow declaration order. Two Y/N text columns are kept in
 * private-set backing properties that JSON skips. They are shown to callers as boolean properties
 * instead.
 */
using Braremex.Domain.Attributes;
using Braremex.Domain.ExtentionMethods;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braremex.Domain.Accounting {
   public class Account {
      /// <summary>
      /// Leaves every property at its default. The two backing flags start at "N", so both boolean
      /// flags read false.
      /// </summary>
      public Account() { }

      /// <summary>
      /// Applies the parts in the order core, name, tax, bank info, subcontract. Reordering these
      /// calls changes which part is applied last.
      /// </summary>
      public Account(CoreAccount coreAccount, NameAccount nameAccount, TaxAccount taxAccount, NameBankInfo nameBankInfo, SubContractAccount subContractAccount) {
         this.SetMatchingPropertyValues(coreAccount);
         this.SetMatchingPropertyValues(nameAccount);
         this.SetMatchingPropertyValues(taxAccount);
         this.SetMatchingPropertyValues(nameBankInfo);
         this.SetMatchingPropertyValues(subContractAccount);
      }

      [FieldIndex(0)] public int Id { get; set; }
      [FieldIndex(1)] public string LedgerCode { get; set; }
      [FieldIndex(2)] public string Code { get; set; }
      [FieldIndex(3)] public int LedgerId { get; set; }
      [FieldIndex(4)] public string Title { get; set; }
      [FieldIndex(5)] public string Type { get; set; }
      [FieldIndex(6)] public int LastAllocationNumber { get; set; }
      [FieldIndex(7)] public string DetailStatus { get; set; }
      [JsonIgnore]
      [FieldIndex(8)] public string ExternalAllocationBacking { get; private set; } = "N";
      [FieldIndex(9)] public string CurrencyCode { get; set; }
      [FieldIndex(10)] public int AccessLevel { get; set; }
      [JsonIgnore]
      [FieldIndex(11)] public string InputAllowedBacking { get; private set; } = "N";

      /// <summary>
      /// Reads true only when the backing text is exactly "Y"; "y", null or any other text reads
      /// false. Setting true writes "Y" and setting false writes "N".
      /// </summary>
      public bool UseExternalAllocation {
         get { return ExternalAllocationBacking == "Y"; }
         set { ExternalAllocationBacking = value ? "Y" : "N"; }
      }

      /// <summary>
      /// Uses the same Y/N mapping as UseExternalAllocation, but over InputAllowedBacking.
      /// </summary>
      public bool InputAllowed {
         get { return InputAllowedBacking == "Y"; }
         set { InputAllowedBacking = value ? "Y" : "N"; }
      }

      /// <summary>
      /// CommentId is left out of JSON while the Comment object itself is serialized. Neither of
      /// them has a FieldIndex.
      /// </summary>
      [JsonIgnore]
      public int CommentId { get; set; }

      public Comment Comment { get; set; }

      /// <summary>
      /// These three carry indices 40 to 42, yet they are declared before the address fields, which
      /// start at 13. Look up positions by attribute number, not by order in the class.
      /// </summary>
      [FieldIndex(40)] public string RoleView { get; set; }
      [FieldIndex(41)] public string RoleModify { get; set; }
      [FieldIndex(42)] public string RolePost { get; set; }
      [FieldIndex(13)] public string Prename { get; set; }
      [FieldIndex(14)] public string AddressName { get; set; }
      [FieldIndex(15)] public string Address1 { get; set; }
      [FieldIndex(16)] public string Address2 { get; set; }
      [FieldIndex(17)] public string Address3 { get; set; }
      [FieldIndex(18)] public string PostTown { get; set; }
      [FieldIndex(19)] public string County { get; set; }
      [FieldIndex(20)] public string Postcode1 { get; set; }
      [FieldIndex(21)] public string Postcode2 { get; set; }
      [FieldIndex(22)] public string Country { get; set; }
      [FieldIndex(23)] public string Telephone { get; set; }
      [FieldIndex(24)] public string FaxNumber { get; set; }
      [FieldIndex(25)] public string TaxNumber { get; set; }
      [FieldIndex(26)] public string Contact { get; set; }
      [FieldIndex(27)] public string Salutation { get; set; }
      [FieldIndex(28)] public string RemittanceStatementComment { get; set; }
      [FieldIndex(29)] public string FactorLedger { get; set; }
      [FieldIndex(30)] public string FactorAccount { get; set; }
      /// <summary>
      /// CreditLimit and TurnoverLimit are nullable, so a missing limit stays null. The
      /// non-nullable decimals further down default to 0 instead.
      /// </summary>
      [FieldIndex(31)] public decimal? CreditLimit { get; set; }
      [FieldIndex(32)] public string TaxCountryCode { get; set; }
      [FieldIndex(33)] public string AddressFormat { get; set; }
      [FieldIndex(34)] public decimal? TurnoverLimit { get; set; }
      [FieldIndex(35)] public string EmailAddress { get; set; }
      /// <summary>
      /// The DateTime properties are not nullable, so an unset date holds DateTime.MinValue rather
      /// than null.
      /// </summary>
      [FieldIndex(36)] public DateTime TaxStartDate { get; set; }
      [FieldIndex(37)] public DateTime TaxEndDate { get; set; }
      [FieldIndex(38)] public string TaxStatus { get; set; }
      [FieldIndex(39)] public string TaxAutomatic { get; set; }
      [FieldIndex(43)] public string BankName { get; set; }
      [FieldIndex(44)] public string BankSortCode { get; set; }
      [FieldIndex(45)] public string BankMediaType { get; set; }
      [FieldIndex(46)] public string BankAccountType { get; set; }
      [FieldIndex(47)] public string BankAccountNumber { get; set; }
      [FieldIndex(48)] public string BankTitle { get; set; }
      [FieldIndex(49)] public string BankReference { get; set; }
      [FieldIndex(50)] public string CertificateType { get; set; }
      [FieldIndex(51)] public string CertificateNumber { get; set; }
      [FieldIndex(52)] public DateTime CertificateStartDate { get; set; }
      [FieldIndex(53)] public DateTime CertificateExpiryDate { get; set; }
      [FieldIndex(54)] public string PublicLiabilityCompanyName { get; set; }
      [FieldIndex(55)] public string PublicLiabilityPolicyNumber { get; set; }
      [FieldIndex(56)] public decimal PublicLiabilityAmount { get; set; }
      [FieldIndex(57)] public DateTime PublicLiabilityExpiryDate { get; set; }
      [FieldIndex(58)] public string PublicLiabilityEvidence { get; set; }
      [FieldIndex(59)] public string EmployersLiabilityCompanyName { get; set; }
      [FieldIndex(60)] public string EmployersLiabilityPolicyNumber { get; set; }
      [FieldIndex(61)] public decimal EmployersLiabilityAmount { get; set; }
      [FieldIndex(62)] public DateTime EmployersLiabilityExpiryDate { get; set; }
      [FieldIndex(63)] public string EmployersLiabilityEvidence { get; set; }
      [FieldIndex(64)] public string RetentionMethod { get; set; }
      [FieldIndex(65)] public decimal RetentionRate { get; set; }
      [FieldIndex(66)] public decimal RetentionLimit { get; set; }
      [FieldIndex(67)] public string CertificateUser { get; set; }
      [FieldIndex(68)] public string CertificateNationalInsuranceNumber { get; set; }
      [FieldIndex(69)] public string CertificateCompanyReg { get; set; }
      [FieldIndex(70)] public string CertificateTradingName { get; set; }
      [FieldIndex(71)] public string CertificateActingFor { get; set; }
      /// <summary>
      /// UserFields has no FieldIndex and no initializer, so it stays null until assigned.
      /// </summary>
      public List<AccountUserfieldValue> UserFields { get; set; }
   }
}

/*
 * Maps NameAccount onto table M_NAMEACCOUNT with a composite key of LedgerCode and Code, stored in
 * columns LEDGER and ACCOUNT. Every other property gets only a column name, with no lengths or
 * required flags, so EF validation here rests on conventions and the property types alone.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class NameAccountMapping: EntityTypeConfiguration<NameAccount>
	{
		public NameAccountMapping()
		{
			// EF6 takes the order of a composite key from the anonymous type, so DbSet.Find must
			// be called as Find(ledgerCode, accountCode), and swapping the two members would
			// reverse that order.
			HasKey(x => new {x.LedgerCode, x.Code});

			Property(x => x.LedgerCode).HasColumnName("LEDGER");
			Property(x => x.Code).HasColumnName("ACCOUNT");
			Property(x => x.Prename).HasColumnName("PRENAME");
			Property(x => x.AddressName).HasColumnName("ADDRESSNAME");
			Property(x => x.Address1).HasColumnName("ADDRESS1");
			Property(x => x.Address2).HasColumnName("ADDRESS2");
			Property(x => x.Address3).HasColumnName("ADDRESS3");
			Property(x => x.PostTown).HasColumnName("POSTTOWN");
			Property(x => x.County).HasColumnName("COUNTY");
			Property(x => x.Postcode1).HasColumnName("POSTCODE1");
			Property(x => x.Postcode2).HasColumnName("POSTCODE2");
			Property(x => x.Country).HasColumnName("COUNTRY");
			Property(x => x.Telephone).HasColumnName("TELEPHONE");
			Property(x => x.FaxNumber).HasColumnName("FAXNO");
			Property(x => x.TaxNumber).HasColumnName("TAXNUMBER");
			Property(x => x.Contact).HasColumnName("CONTACT");
			Property(x => x.Salutation).HasColumnName("SALUTATION");
			Property(x => x.RemittanceStatementComment).HasColumnName("RSCOMMENT");
			Property(x => x.FactorLedger).HasColumnName("FACTORLEDGER");
			Property(x => x.FactorAccount).HasColumnName("FACTORACCOUNT");
			Property(x => x.CreditLimit).HasColumnName("CREDITLIMIT");
			Property(x => x.TaxCountryCode).HasColumnName("TAXCTRYCODE");
			Property(x => x.AddressFormat).HasColumnName("ADDRESSFORMAT");
			Property(x => x.TurnoverLimit).HasColumnName("TURNOVERLIMIT");
			Property(x => x.EmailAddress).HasColumnName("EMAIL_ADDRESS");

			ToTable("M_NAMEACCOUNT");
		}
	}
}

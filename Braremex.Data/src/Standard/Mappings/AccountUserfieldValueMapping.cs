/*
 * Maps AccountUserfieldValue onto D_ACCOUNTUSERFIELDS, storing only the account, the user field
 * and the value; the user field's descriptive details are ignored and are never loaded from this
 * table.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class AccountUserfieldValueMapping : EntityTypeConfiguration<AccountUserfieldValue>
	{
		public AccountUserfieldValueMapping()
		{
			// Identity is the pair of account and user field, so Entity Framework tracks at most
			// one value per field per account.
			HasKey(x => new { x.AccountId, x.UserFieldId });

			// Id is stored in the ID column, but it is not part of the key.
			Property(x => x.Id).HasColumnName("ID");
			Property(e => e.AccountId).HasColumnName("ACCOUNT_ID");
			Property(e => e.UserFieldId).HasColumnName("USERFIELD_ID");
			Property(e => e.Value).HasColumnName("USERFIELD_VALUE");
			
			Ignore(x => x.Title);
			Ignore(x => x.Description);
			Ignore(x => x.Mandatory);
			Ignore(x => x.Type);
			Ignore(x => x.Keylist);
			Ignore(x => x.LedgerId);
			Ignore(x => x.UserFieldLedgerId);

			ToTable("D_ACCOUNTUSERFIELDS");
		}
	}
}

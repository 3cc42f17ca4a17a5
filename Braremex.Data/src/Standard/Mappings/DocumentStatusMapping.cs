/*
 * Maps DocumentStatus onto MP_DOCSTATUS, keyed by its Code, which is stored in POPSTATUS. Five
 * flags are persisted through Backing properties, and their public counterparts are ignored. The
 * remaining settings map directly to their columns.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class DocumentStatusMapping : EntityTypeConfiguration<DocumentStatus>
	{
		public DocumentStatusMapping()
		{
			// Code is the key, so Entity Framework treats two statuses with the same code as the
			// same entity.
			HasKey(x => x.Code);

			Property(x => x.Code).HasColumnName("POPSTATUS");
			Property(x => x.Title).HasColumnName("TITLE");
			Property(x => x.SetDetailStatusBacking).HasColumnName("SETDETAILS");
			Property(x => x.SetDocumentStatusModeBacking).HasColumnName("SETDOCUMENT");
			Property(x => x.LinkedDetailStatusMode).HasColumnName("SETLINKED");
			Property(x => x.AutoPrintBacking).HasColumnName("AUTOPRINT");
			Property(x => x.CommitAmountBacking).HasColumnName("COMMITAMOUNT");
			Property(x => x.FixedBacking).HasColumnName("FIXED");
			Property(x => x.AdvancementDocumentType).HasColumnName("ADVANCE");
			Property(x => x.StockQuantityUpdateType).HasColumnName("STOCKLINK");
			Property(x => x.DisputeReturns).HasColumnName("DISPUTE");
			Property(x => x.AccrueValue).HasColumnName("ACCRUE_VALUE");

			// Each member ignored here has a Backing property mapped above; ignoring it keeps
			// Entity Framework from adding a second column for the same value.
			Ignore(x => x.SetDetailStatus);
			Ignore(x => x.SetDocumentStatusMode);
			Ignore(x => x.AutoPrint);
			Ignore(x => x.CommitAmount);
			Ignore(x => x.Fixed);

			ToTable("MP_DOCSTATUS");
		}
	}
}

/*
 * Maps DocumentTypeRange onto D_DOCTYPERANGE, keyed by Id, storing the range's first, next and
 * last numbers along with its type, detail status, currency and access level.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class DocumentTypeRangeMapping : EntityTypeConfiguration<DocumentTypeRange>
	{
		public DocumentTypeRangeMapping()
		{
			HasKey(x => x.Id);

			Property(e => e.DocumentType).HasColumnName("DOCTYPE");
			Property(e => e.RangeType).HasColumnName("RANGETYPE");
			Property(e => e.DetailStatus).HasColumnName("DETAILSTATUS");
			Property(e => e.CurrencyCode).HasColumnName("CURRENCY");
			Property(e => e.AccessLevel).HasColumnName("ACCESS");
			Property(e => e.CommentId).HasColumnName("COMMID");
			Property(e => e.FirstNumber).HasColumnName("FIRSTNUMBER");
			Property(e => e.NextNumber).HasColumnName("NEXTNUMBER");
			Property(e => e.LastNumber).HasColumnName("LASTNUMBER");
			
			// Only CommentId is stored; Comment is never loaded from or saved to this table.
			Ignore(x => x.Comment);

			ToTable("D_DOCTYPERANGE");
		}
	}
}

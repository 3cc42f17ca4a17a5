/*
 * Maps RecurringDocument onto M_DOCRECUR, keyed by Name. The source and target document settings,
 * interval, date range and occurrence count are stored as plain columns.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class RecurringDocumentMapping : EntityTypeConfiguration<RecurringDocument>
	{
		public RecurringDocumentMapping()
		{
			// Name is the key, so within one context each recurring document name belongs to at
			// most one tracked entity.
			HasKey(x => x.Name);

			Property(e => e.Name).HasColumnName("NAME");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.TargetDocumentType).HasColumnName("TARGETTYPE");
			Property(e => e.TargetDocumentInitialStatus).HasColumnName("TARGETSTATUS");
			Property(e => e.SourceDocumentType).HasColumnName("SOURCETYPE");
			Property(e => e.SourceDocumentNumber).HasColumnName("DOCNUM");
			Property(e => e.Interval).HasColumnName("INTERVAL");
			Property(e => e.IntervalType).HasColumnName("INTERVALTYPE");
			// The month-end setting is stored through UseLastDayOfMonthBacking; UseLastDayOfMonth
			// itself is ignored below so that it adds no column.
			Property(e => e.UseLastDayOfMonthBacking).HasColumnName("MONTHEND");
			Property(e => e.StartDate).HasColumnName("STARTDATE");
			Property(e => e.EndDate).HasColumnName("ENDDATE");
			Property(e => e.NumberOfOccurrences).HasColumnName("NUMOCCUR");
			Property(e => e.PeriodType).HasColumnName("PERIODTYPE");
			
			Ignore(x => x.UseLastDayOfMonth);

			ToTable("M_DOCRECUR");
		}
	}
}

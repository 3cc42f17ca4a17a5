/*
 * Maps CurrencyRate onto D_CURRENCY, keyed by Id. Because the key is Id rather than CurrencyCode,
 * the mapping allows several rows to share one currency code, each with its own StartDate, Rate
 * and RateDecimals.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class CurrencyRateMapping : EntityTypeConfiguration<CurrencyRate>
	{
		public CurrencyRateMapping()
		{
			HasKey(x => x.Id);

			Property(e => e.CurrencyCode).HasColumnName("CURRENCY");
			Property(e => e.StartDate).HasColumnName("STARTDATE");
			Property(e => e.Rate).HasColumnName("RATE");
			Property(e => e.RateDecimals).HasColumnName("RATEDECIMALS");
			
			ToTable("D_CURRENCY");
		}
	}
}

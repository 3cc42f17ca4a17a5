/*
 * Maps NominalAnalysis onto D_NOMANALYSIS, keyed by code and company together, with two flags
 * persisted through Backing properties.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class NominalAnalysisMapping : EntityTypeConfiguration<NominalAnalysis>
	{
		public NominalAnalysisMapping()
		{
			// The key is Code plus CompanyCode, so the same analysis code can exist once for each
			// company; Id is mapped to ID, but Entity Framework does not use it for identity.
			HasKey(x => new { x.Code, x.CompanyCode });

			Property(x => x.Id).HasColumnName("ID");
			Property(e => e.Code).HasColumnName("ANALYSISCODE");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.PositionFrom).HasColumnName("POSFROM");
			Property(e => e.PositionTo).HasColumnName("POSTO");
			Property(e => e.Navigate).HasColumnName("NAVIGATE");
			Property(e => e.IsProtectedBacking).HasColumnName("PROTECTED");
			Property(e => e.IsRequiredBacking).HasColumnName("REQUIRED");
			Property(e => e.KeyListCode).HasColumnName("KEYLIST");
			Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");

			// The public flags are ignored, so only their Backing values reach the PROTECTED and
			// REQUIRED columns.
			Ignore(x => x.IsProtected);
			Ignore(x => x.IsRequired);

			ToTable("D_NOMANALYSIS");
		}
	}
}

/*
 * Maps the Company entity to the M_COMPANY table for Entity Framework, marking all four properties
 * as required.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class CompanyMapping : EntityTypeConfiguration<Company>
    {
        public CompanyMapping()
        {
            // Id alone is the key, so this mapping does not stop two companies from sharing a
            // Code.
            this.HasKey(e => e.Id);
            this.Property(e => e.Id).IsRequired().HasColumnName("ID");
            this.Property(e => e.Code).IsRequired().HasColumnName("COMPANYCODE");
            this.Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            this.Property(e => e.UseTax).IsRequired().HasColumnName("USE_TAX");
            this.ToTable("M_COMPANY");
        }
    }
}

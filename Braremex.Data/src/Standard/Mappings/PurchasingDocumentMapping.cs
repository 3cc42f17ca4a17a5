/*
 * Maps PurchasingDocument onto the MP_DOCUMENT table. Its header columns reuse the names from the
 * M_DOCUMENT mapping, such as DOCTYPE, DOCNUM and AUTHSTATUS. It adds columns for nominal and
 * account codes, address, required date, status, sourcing, amounts, location and contact. The
 * titles, the total, the comment, the detail lines and the attachment count are kept out of the
 * model.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingDocumentMapping : EntityTypeConfiguration<PurchasingDocument>
    {
        public PurchasingDocumentMapping()
        {
            HasKey(x => x.Id);

            // Unlike AccountingDocument, this mapping has an UpdateCount column, UPCOUNT, and no
            // Currency column.
            Property(x => x.UpdateCount).IsRequired().HasColumnName("UPCOUNT");
            Property(e => e.Type).IsRequired().HasColumnName("DOCTYPE");
            Property(e => e.Number).IsRequired().HasColumnName("DOCNUM");
            Property(e => e.DocumentDate).IsRequired().HasColumnName("DOCDATE");
            Property(e => e.YearCode).IsRequired().HasColumnName("YEARCODE");
            Property(e => e.PeriodCode).IsRequired().HasColumnName("PERIOD");
            Property(e => e.InputDate).IsRequired().HasColumnName("INPUTDATE");
            Property(e => e.InputTime).IsRequired().HasColumnName("INPUTTIME");
            Property(e => e.UserId).IsRequired().HasColumnName("USERID");
            Property(e => e.CommentId).IsRequired().HasColumnName("COMMID");

            // From here on only CompanyCode and AuthorisationStatus are marked required, so the
            // other columns may be empty where their property types allow it.
            Property(x => x.NominalCode).HasColumnName("NOMINAL");
            Property(x => x.AccountCode).HasColumnName("ACCOUNT");
            Property(x => x.Address).HasColumnName("ADDRESS");
            Property(x => x.RequiredDate).HasColumnName("REQUIREDDATE");
            Property(x => x.OrderProcessingStatus).HasColumnName("POPSTATUS");
            Property(x => x.SourceReference).HasColumnName("SOURCEREF");
            Property(x => x.SourcingCost).HasColumnName("SOURCINGCOST");
            Property(x => x.Person).HasColumnName("PERSON");

            Property(e => e.UserField1).HasColumnName("USERFIELD1");
            Property(e => e.UserField2).HasColumnName("USERFIELD2");
            Property(e => e.UserField3).HasColumnName("USERFIELD3");
            Property(e => e.Amount).HasColumnName("AMOUNT");
            Property(e => e.LocationCode).HasColumnName("LOCATION");
            Property(e => e.ContactCode).HasColumnName("CONTACTCODE");
            Property(e => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE");
            Property(e => e.SettlementAmount).HasColumnName("SETTLEMENTAMOUNT");
            Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
            Property(e => e.AuthorisationStatus).IsRequired().HasColumnName("AUTHSTATUS");

            // Total and the two titles are ignored while Amount and the nominal and account codes
            // are stored. EF therefore neither loads nor saves those ignored values; only the
            // stored Amount and codes come from the table.
            Ignore(x => x.Comment);
            Ignore(x => x.DetailLines);
            Ignore(x => x.NominalTitle);
            Ignore(x => x.AccountTitle);
            Ignore(x => x.AttachmentCount);
            Ignore(x => x.Total);

            ToTable("MP_DOCUMENT");
        }
    }
}

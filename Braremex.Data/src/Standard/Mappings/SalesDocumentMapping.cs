/*
 * Maps the SalesDocument header to the MS_DOCUMENT table for Entity Framework, keyed on Id. The
 * first block of header columns, plus CompanyCode and AuthorisationStatus, are marked required;
 * the other columns take their nullability from their property types. Comment and DetailLines are
 * left out of the model, so EF neither loads nor saves them with the document.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure.Annotations;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
   public class SalesDocumentMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<SalesDocument>
   {
      public SalesDocumentMapping()
      {
         // Id has no HasColumnName, so by convention it maps to a column named Id.
         HasKey(x => x.Id);
         // UpdateCount is a plain required column, not a concurrency token, so EF does not compare
         // it when updating.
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

         // From here on, columns carry no IsRequired; a nullable property type gives a nullable
         // column.
         Property(x => x.NominalCode).HasColumnName("NOMINAL");
         Property(x => x.AccountCode).HasColumnName("ACCOUNT");
         Property(e => e.LocationCode).HasColumnName("LOCATION");
         Property(x => x.RequiredDate).HasColumnName("REQUIREDDATE");
         Property(x => x.OrderProcessingStatus).HasColumnName("SOPSTATUS");
         Property(x => x.SourceReference).HasColumnName("SOURCEREF");
         Property(x => x.DeliveryCost).HasColumnName("DELIVERYCOST");
         Property(x => x.Person).HasColumnName("PERSON");
         Property(x => x.Currency).HasColumnName("CURRENCY");
         Property(x => x.Notes).HasColumnName("NOTES");
         Property(e => e.UserField1).HasColumnName("USERFIELD1");
         Property(e => e.UserField2).HasColumnName("USERFIELD2");
         Property(e => e.UserField3).HasColumnName("USERFIELD3");
         Property(e => e.ContactCode).HasColumnName("CONTACTCODE");
         // CompanyCode is required even though it sits among the optional columns.
         Property(e => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE");

         Property(e => e.SettlementAmount).HasColumnName("SETTLEMENTAMOUNT");
         Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
         // AuthorisationStatus is required, while the authorising user in AUTHUSER may be left
         // empty.
         Property(e => e.AuthorisationStatus).IsRequired().HasColumnName("AUTHSTATUS");

         // Ignoring these keeps the comment and detail lines out of the model, so EF never reads
         // or writes them with this table.
         Ignore(x => x.Comment);
         Ignore(x => x.DetailLines);

         ToTable("MS_DOCUMENT");
      }
   }
}

/*
 * Maps the AccountingDocument entity onto the M_DOCUMENT table for Entity Framework's code-first
 * model. It gives each stored property its column name and marks which ones must hold a value.
 * Properties that are not stored are excluded so the model matches the table.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class AccountingDocumentMapping : EntityTypeConfiguration<AccountingDocument>
    {
        public AccountingDocumentMapping()
        {
            // Id gets no HasColumnName, so its column keeps the property name by convention.
            HasKey(x => x.Id);

            Property(e => e.Type).IsRequired().HasColumnName("DOCTYPE");
            Property(e => e.Number).IsRequired().HasColumnName("DOCNUM");
            Property(e => e.DocumentDate).IsRequired().HasColumnName("DOCDATE");
            Property(e => e.YearCode).IsRequired().HasColumnName("YEARCODE");
            Property(e => e.PeriodCode).IsRequired().HasColumnName("PERIOD");
            Property(e => e.InputDate).IsRequired().HasColumnName("INPUTDATE");
            Property(e => e.InputTime).IsRequired().HasColumnName("INPUTTIME");
            Property(e => e.Currency).HasColumnName("CURRENCY");
            Property(e => e.UserId).IsRequired().HasColumnName("USERID");
            Property(e => e.CommentId).IsRequired().HasColumnName("COMMID");

            // These columns and Currency carry no IsRequired, so whether they can be null follows
            // each property's CLR type alone.
            Property(e => e.PreviousDate).HasColumnName("PREVIOUSDATE");
            Property(e => e.PreviousTime).HasColumnName("PREVIOUSTIME");
            Property(e => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE");
            Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
            Property(e => e.UserField1).HasColumnName("USERFIELD1");
            Property(e => e.UserField2).HasColumnName("USERFIELD2");
            Property(e => e.UserField3).HasColumnName("USERFIELD3");
            Property(e => e.AuthorisationStatus).IsRequired().HasColumnName("AUTHSTATUS");

            // Comment, DetailLines and AttachmentCount are left out of the model, so EF neither
            // reads them from M_DOCUMENT nor writes them back.
            Ignore(x => x.Comment);
            Ignore(x => x.DetailLines);
            Ignore(x => x.AttachmentCount);

            ToTable("M_DOCUMENT");
        }
    }
}

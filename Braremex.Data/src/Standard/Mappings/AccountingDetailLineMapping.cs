/*
 * Tells Entity Framework 6 how AccountingDetailLine entities are stored in the D_DETAILS table.
 * The constructor records the key, the column name for each mapped property, which columns are
 * required, and which properties stay out of the database. These settings take effect only when an
 * instance is added to a DbModelBuilder's configurations while the model is built. From then on,
 * every query and save of this entity uses these column names.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class AccountingDetailLineMapping
         : EntityTypeConfiguration<AccountingDetailLine>
    {
        public AccountingDetailLineMapping()
        {
            // Id gets no column name, so EF's default naming applies and the key column is
            // expected to be called Id. EF uses this key to track each loaded row, so rows that
            // share an Id cannot both be tracked in one context.
            this.HasKey(x => x.Id);
            // Each string below is the exact column name EF writes into the SQL it generates, so
            // editing one breaks reads and writes unless the table column has that name. With EF's
            // default validation on save, IsRequired rejects a null value in that property before
            // any SQL runs.
            this.Property(e => e.NominalCode).HasColumnName("NOMINAL").IsRequired();
            this.Property(e => e.AccountCode).HasColumnName("ACCOUNT");
            this.Property(e => e.CrossLedgerCode).HasColumnName("XLEDGER");
            this.Property(e => e.CrossAccountCode).HasColumnName("XACCOUNT");
            this.Property(e => e.DocumentDate).HasColumnName("DOCDATE").IsRequired();
            this.Property(e => e.YearCode).HasColumnName("YEARCODE").IsRequired();
            this.Property(e => e.PeriodCode).HasColumnName("PERIOD").IsRequired();
            this.Property(e => e.ValueInHomeCurrency).HasColumnName("VALUE").IsRequired();
            this.Property(e => e.ValueInNominalCurrency).HasColumnName("NOMCURRENCY").IsRequired();
            this.Property(e => e.ValueInAccountCurrency).HasColumnName("ACCCURRENCY").IsRequired();
            this.Property(e => e.ValueInDocumentCurrency).HasColumnName("DOCCURRENCY").IsRequired();
            this.Property(e => e.UserValue).HasColumnName("USERVALUE").IsRequired();
            this.Property(e => e.Description).HasColumnName("DESCRIPTION");
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.DocumentNumber).HasColumnName("DOCNUM").IsRequired();
            this.Property(e => e.Status).HasColumnName("DETAILSTATUS").IsRequired();
            this.Property(e => e.ReferenceNumber).HasColumnName("REFNO").IsRequired();
            this.Property(e => e.PayList).HasColumnName("PAYLIST");
            this.Property(e => e.AllocationNumber).HasColumnName("ALLOCATION").IsRequired();
            this.Property(e => e.DueDate).HasColumnName("DUEDATE");
            this.Property(e => e.Discount).HasColumnName("DISCOUNT").IsRequired();
            this.Property(e => e.CommentId).HasColumnName("COMMID").IsRequired();
            this.Property(e => e.HighDate).HasColumnName("HIGHDATE");
            this.Property(e => e.HighYear).HasColumnName("HIGHYEAR");
            this.Property(e => e.HighPeriod).HasColumnName("HIGHPERIOD");
            this.Property(e => e.LedgerCode).HasColumnName("LEDGER");
            this.Property(e => e.InputDate).HasColumnName("INPUTDATE").IsRequired();
            this.Property(e => e.InputTime).HasColumnName("INPUTTIME").IsRequired();
            this.Property(e => e.UserField1).HasColumnName("USERFIELD1");
            this.Property(e => e.UserField2).HasColumnName("USERFIELD2");
            this.Property(e => e.UserField3).HasColumnName("USERFIELD3");
            this.Property(e => e.CompanyCode).HasColumnName("COMPANYCODE").IsRequired();
            this.Property(e => e.TaxCode).HasColumnName("TAXTYPE");
            this.Property(e => e.DocumentId).HasColumnName("DOC_ID").IsRequired();
            this.Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
            this.Property(e => e.TransactionType).HasColumnName("TRANSACTIONTYPE").IsRequired();
            // Comment and DetailAnalysisFields are left out of the model: EF neither loads nor
            // saves them, so whatever they hold comes from code outside this mapping.
            this.Ignore(x => x.Comment);
            this.Ignore(x => x.DetailAnalysisFields);
            this.ToTable("D_DETAILS");
        }        
    }
}

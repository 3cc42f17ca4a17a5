/*
 * Maps SalesDetailLine entities to the DS_DETAILS table for Entity Framework 6, following the same
 * order as the purchasing mapping. Several columns that the purchasing mapping requires are
 * optional here: INPUTDATE, INPUTTIME and DOC_ID carry no IsRequired. As a result, EF validation
 * accepts null for them where their property types allow it.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class SalesDetailLineMapping
         : EntityTypeConfiguration<SalesDetailLine>
    {
        public SalesDetailLineMapping()
        {
            // As in the other detail mappings, Id is the key under EF's default column name. Each
            // DS_DETAILS row needs a distinct Id for EF to track the lines separately.
            this.HasKey(x => x.Id);
            this.Property(e => e.UpdateCount).HasColumnName("UPCOUNT").IsRequired();
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.DocumentNumber).HasColumnName("DOCNUM").IsRequired();
            this.Property(e => e.Status).HasColumnName("DETAILSTATUS");
            this.Property(e => e.ReferenceNumber).HasColumnName("REFNO").IsRequired();
            this.Property(e => e.DocumentDate).HasColumnName("DOCDATE");
            this.Property(e => e.YearCode).HasColumnName("YEARCODE").IsRequired();
            this.Property(e => e.PeriodCode).HasColumnName("PERIOD").IsRequired();
            this.Property(e => e.DueDate).HasColumnName("DUEDATE");
            // Sales lines map NominalCode and AccountCode straight to NOMINAL and ACCOUNT, with no
            // separate document-level codes as on purchasing lines.
            this.Property(e => e.NominalCode).HasColumnName("NOMINAL");
            this.Property(e => e.AccountCode).HasColumnName("ACCOUNT");
            this.Property(e => e.Location).HasColumnName("LOCATION");
            this.Property(e => e.Description).HasColumnName("DESCRIPTION");
            this.Property(e => e.Quantity).HasColumnName("QUANTITY");
            this.Property(e => e.Amount).HasColumnName("AMOUNT");
            this.Property(e => e.DiscountRate).HasColumnName("DISCOUNTRATE");
            this.Property(e => e.DiscountAmount).HasColumnName("DISCOUNTAMOUNT");
            this.Property(e => e.TotalAmount).HasColumnName("TOTALAMOUNT");
            this.Property(e => e.TaxRate).HasColumnName("VATRATE");
            // OrderProcessingStatus reads SOPSTATUS here but POPSTATUS in the purchasing mapping,
            // so the same property name points at a different column in each table.
            this.Property(e => e.OrderProcessingStatus).HasColumnName("SOPSTATUS");
            this.Property(e => e.StockTypeCode).HasColumnName("STOCKTYPE");
            this.Property(e => e.StockItemCode).HasColumnName("STOCKITEM");
            this.Property(e => e.CommentId).HasColumnName("COMMID").IsRequired();
            this.Property(e => e.UserId).HasColumnName("USERID").IsRequired();
            this.Property(e => e.InputDate).HasColumnName("INPUTDATE");
            this.Property(e => e.InputTime).HasColumnName("INPUTTIME");
            this.Property(e => e.Person).HasColumnName("PERSON");
            this.Property(e => e.UserField1).HasColumnName("USERFIELD1");
            this.Property(e => e.UserField2).HasColumnName("USERFIELD2");
            this.Property(e => e.UserField3).HasColumnName("USERFIELD3");
            this.Property(e => e.CompanyCode).HasColumnName("COMPANYCODE").IsRequired();
            this.Property(e => e.ActionedQuantity).HasColumnName("ACTIONEDQTY");
            this.Property(e => e.AllocatedQuantity).HasColumnName("ALLOCATEDQTY");
            this.Property(e => e.BudgetCode).HasColumnName("BUDGETCODE");
            this.Property(e => e.TaxCode).HasColumnName("TAXTYPE");
            this.Property(e => e.Unit).HasColumnName("UNIT");
            this.Property(e => e.DocumentId).HasColumnName("DOC_ID");
            this.Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
            // Only Comment and SourceDetailId are kept out of the model here, so EF neither loads
            // nor saves them.
            this.Ignore(x => x.Comment);
            this.Ignore(x => x.SourceDetailId);
            this.ToTable("DS_DETAILS");
        }        
    }
}

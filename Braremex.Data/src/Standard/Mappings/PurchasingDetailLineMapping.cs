/*
 * Maps PurchasingDetailLine entities to the DP_DETAILS table for Entity Framework 6, in the same
 * order as the accounting mapping: key, column names and required columns, then ignored properties
 * and the table name. It differs in naming. NominalCode and AccountCode are bound to PNOMINAL and
 * PACCOUNT, while the NOMINAL and ACCOUNT columns feed DocumentNominalCode and
 * DocumentAccountCode.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingDetailLineMapping
         : EntityTypeConfiguration<PurchasingDetailLine>
    {
        public PurchasingDetailLineMapping()
        {
            this.HasKey(x => x.Id);
            // UPCOUNT is mapped as an ordinary required column. Nothing here marks it as a
            // concurrency token, so EF does not compare it when saving.
            this.Property(e => e.UpdateCount).HasColumnName("UPCOUNT").IsRequired();
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.DocumentNumber).HasColumnName("DOCNUM").IsRequired();
            // DETAILSTATUS is not marked required here, whereas the accounting mapping requires
            // it. A purchasing line can therefore be saved with a null status if the property type
            // allows null, and the same holds for DOCDATE below.
            this.Property(e => e.Status).HasColumnName("DETAILSTATUS");
            this.Property(e => e.ReferenceNumber).HasColumnName("REFNO").IsRequired();
            this.Property(e => e.DocumentDate).HasColumnName("DOCDATE");
            this.Property(e => e.YearCode).HasColumnName("YEARCODE").IsRequired();
            this.Property(e => e.PeriodCode).HasColumnName("PERIOD").IsRequired();
            this.Property(e => e.DueDate).HasColumnName("DUEDATE");
            // In the sales and accounting mappings, NominalCode maps to NOMINAL. Here NOMINAL
            // holds DocumentNominalCode and NominalCode reads PNOMINAL, and ACCOUNT and PACCOUNT
            // split the same way. Code that copies values between line types has to follow the
            // columns, not the property names.
            this.Property(e => e.DocumentNominalCode).HasColumnName("NOMINAL");
            this.Property(e => e.NominalCode).HasColumnName("PNOMINAL");
            this.Property(e => e.DocumentAccountCode).HasColumnName("ACCOUNT");
            this.Property(e => e.AccountCode).HasColumnName("PACCOUNT");
            this.Property(e => e.BudgetCode).HasColumnName("BUDGETCODE");
            this.Property(e => e.Description).HasColumnName("DESCRIPTION");
            this.Property(e => e.ItemsPerBatch).HasColumnName("ITEMSPERBATCH");
            this.Property(e => e.Quantity).HasColumnName("QUANTITY");
            this.Property(e => e.PricePerBatch).HasColumnName("PRICEPERBATCH");
            this.Property(e => e.DiscountRate).HasColumnName("DISCOUNTRATE");
            this.Property(e => e.DiscountAmount).HasColumnName("DISCOUNTAMOUNT");
            this.Property(e => e.TotalCost).HasColumnName("TOTALCOST");
            this.Property(e => e.TaxRate).HasColumnName("VATRATE");
            this.Property(e => e.OrderProcessingStatus).HasColumnName("POPSTATUS");
            this.Property(e => e.StockTypeCode).HasColumnName("STOCKTYPE");
            this.Property(e => e.StockItemCode).HasColumnName("STOCKITEM");
            this.Property(e => e.CommentId).HasColumnName("COMMID").IsRequired();
            this.Property(e => e.UserId).HasColumnName("USERID").IsRequired();
            this.Property(e => e.InputDate).HasColumnName("INPUTDATE").IsRequired();
            this.Property(e => e.InputTime).HasColumnName("INPUTTIME").IsRequired();
            this.Property(e => e.Person).HasColumnName("PERSON");
            this.Property(e => e.UserField1).HasColumnName("USERFIELD1");
            this.Property(e => e.UserField2).HasColumnName("USERFIELD2");
            this.Property(e => e.UserField3).HasColumnName("USERFIELD3");
            this.Property(e => e.CompanyCode).HasColumnName("COMPANYCODE").IsRequired();
            this.Property(e => e.ActionedQuantity).HasColumnName("ACTIONEDQTY");
            this.Property(e => e.ShowPrices).HasColumnName("SHOWPRICES");
            this.Property(e => e.TaxCode).HasColumnName("TAXTYPE");
            this.Property(e => e.Unit).HasColumnName("UNIT");
            this.Property(e => e.DocumentId).HasColumnName("DOC_ID").IsRequired();
            this.Property(e => e.AuthorisationUserId).HasColumnName("AUTHUSER");
            // All six ignored properties, including the three Title properties and SourceDetailId,
            // are outside the model. EF neither fills them on load nor writes them on save.
            this.Ignore(x => x.Comment);
            this.Ignore(x => x.SourceDetailId);
            this.Ignore(x => x.NominalTitle);
            this.Ignore(x => x.AccountTitle);
            this.Ignore(x => x.ProcessingStatusTitle);
            this.Ignore(x => x.DetailAnalysisFields);
            this.ToTable("DP_DETAILS");
        }        
    }
}

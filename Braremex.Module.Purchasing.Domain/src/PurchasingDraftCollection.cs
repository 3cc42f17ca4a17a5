/*
 * Holds at most one draft for each of four document type codes and lets code reach a draft by its
 * code through a string indexer.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System;

    public class PurchasingDraftCollection
    {
        public PurchasingDraft Req { get; set; }

        public PurchasingDraft Pord { get; set; }

        public PurchasingDraft Grn { get; set; }

        public PurchasingDraft Inv { get; set; }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, this["PORD"] reads or writes Pord,
        /// while "pord", an unknown code or null falls to default and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PurchasingDraft this[string documentType]
        {
            get
            {
                switch (documentType)
                {
                    case "REQ":
                        return this.Req;
                    case "PORD":
                        return this.Pord;
                    case "GRN":
                        return this.Grn;
                    case "INV":
                        return this.Inv;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(documentType));
                }
            }
            // Stores the value, which may be null, in the single member for the code. The getter
            // and setter must list the same four codes, or a draft could be set but not read back.
            set
            {
                switch (documentType)
                {
                    case "REQ":
                        this.Req = value;
                        break;
                    case "PORD":
                        this.Pord = value;
                        break;
                    case "GRN":
                        this.Grn = value;
                        break;
                    case "INV":
                        this.Inv = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(documentType));
                }
            }
        }
    }
}

using System;
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Analysis index definition; its flags use their own letter pairs rather than "Y"/"N".
    /// </summary>
    public class Index
    {
        #region FieldIndex 0
        
        /// <summary>
        /// Gets or sets the index identifier.
        /// </summary>
        /// <value>
        /// The index identifier.
        /// </value>
        [FieldIndex(0)]
        public int Id { get; set; }
        
        /// <summary>
        /// Gets or sets the index Code.
        /// </summary>
        /// <value>
        /// The index Code.
        /// </value>
        [FieldIndex(1)]
        public string Code { get; set; }
        
        /// <summary>
        /// Gets or sets the index title.
        /// </summary>
        /// <value>
        /// The index title.
        /// </value>
        [FieldIndex(2)]
        public string Title { get; set; }
        
        /// <summary>
        /// Gets or sets the index type.
        /// </summary>
        /// <value>
        /// The index type.
        /// </value>
        [FieldIndex(3)]
        public string IndexType { get; set; }
        
        /// <summary>
        /// Gets or sets the ledger code.
        /// </summary>
        /// <value>
        /// The ledger code.
        /// </value>
        [FieldIndex(4)]
        public string LedgerCode { get; set; }

        /// <summary>
        /// Gets or sets the key field.
        /// </summary>
        /// <value>
        /// The key field.
        /// </value>
        [FieldIndex(5)]
        public string KeyField { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Index"/> is closed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if closed; otherwise, <c>false</c>.
        /// </value>
        public bool IsClosedSet
        {
            // Only "C" means closed; the backing defaults to "O", so a new index is open.
            get
            {
                // Any code other than an exact "C", including null, reads as open.
                return this.IsClosedSetBacking == "C";
            }
            set
            {
                // Writes "C" or "O".
                this.IsClosedSetBacking = value ? "C" : "O";
            }
        }

        /// <summary>
        /// Gets or sets the is closed set backing.
        /// </summary>
        /// <value>
        /// The is closed set backing.
        /// </value>
        [FieldIndex(6)]
        [JsonIgnore]
        public string IsClosedSetBacking { get; private set; } = "O";

        /// <summary>
        /// Gets or sets a value indicating whether this instance is multiple entry.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is multiple entry; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultipleEntry
        {
            // Only "M" is multiple entry; the default backing is "M", so a new index allows
            // multiple entries.
            get
            {
                // Any code other than an exact "M", including null or "S", reads as single entry.
                return this.IsMultipleEntryBacking == "M";
            }
            set
            {
                // Writes "M" or "S".
                this.IsMultipleEntryBacking = value ? "M" : "S";
            }
        }

        /// <summary>
        /// Gets or sets the is multiple entry backing.
        /// </summary>
        /// <value>
        /// The is multiple entry backing.
        /// </value>
        [FieldIndex(7)]
        [JsonIgnore]
        public string IsMultipleEntryBacking { get; private set; } = "M";

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Index"/> is compulsory.
        /// </summary>
        /// <value>
        ///   <c>true</c> if compulsory; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompulsory
        {
            // Only "C" means compulsory; the default backing "O" makes a new index optional.
            get
            {
                // Any code other than an exact "C" reads as optional.
                return this.IsCompulsoryBacking == "C";
            }
            set
            {
                // Writes "C" or "O".
                this.IsCompulsoryBacking = value ? "C" : "O";
            }
        }

        /// <summary>
        /// Gets or sets the is compulsory backing.
        /// </summary>
        /// <value>
        /// The is compulsory backing.
        /// </value>
        [FieldIndex(8)]
        [JsonIgnore]
        public string IsCompulsoryBacking { get; private set; } = "O";

        #endregion
    }
}

/*
 * Describes one analysis field for nominals: its code, title, a PositionFrom/PositionTo range, a
 * Navigate number, a key list code, and protected and required flags. Both flags use a "Y"/"N"
 * string backing that holds the FieldIndex and is hidden from JSON, behind a bool wrapper.
 * CompanyCode has no FieldIndex.
 */
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class NominalAnalysis
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        /// <summary>
        /// Code is an int here, unlike the string codes of most other classes in this namespace.
        /// </summary>
        [Attributes.FieldIndex(1)]
        public int Code { get; set; }
        [Attributes.FieldIndex(2)]
        public string Title { get; set; }
        [Attributes.FieldIndex(3)]
        public int PositionFrom { get; set; }
        [Attributes.FieldIndex(4)]
        public int PositionTo { get; set; }
        [Attributes.FieldIndex(5)]
        public int Navigate { get; set; }
        [Attributes.FieldIndex(6)]
        [JsonIgnore]
        public string IsProtectedBacking { get; private set; } = "N";
        public bool IsProtected
        {
            get
            {
                return IsProtectedBacking == "Y";
            }

            set
            {
                IsProtectedBacking = value ? "Y" : "N";
            }
        }
        [Attributes.FieldIndex(7)]
        [JsonIgnore]
        public string IsRequiredBacking { get; private set; } = "N";
        public bool IsRequired
        {
            get
            {
                return IsRequiredBacking == "Y";
            }

            set
            {
                IsRequiredBacking = value ? "Y" : "N";
            }
        }
        [Attributes.FieldIndex(8)]
        public string KeyListCode { get; set; }
        public string CompanyCode { get; set; }
    }
}

/*
 * Holds an account's sector and model as raw integer codes plus the customer name, and turns each
 * code into its enum member name when read.
 */
using System;

namespace BRAROZO.Online.Services.GainsightClient.Models
{
    public class AccountIdentity
    {
        private readonly int _sector;
        private readonly int _model;
        public AccountIdentity(int sector, int model, string customerName)
        {
            _sector = sector;
            _model = model;

            CustomerName = customerName;
        }

        public string Sector
        {
            // Enum.GetName returns null for an undefined code, so 2 reads "Education" but 0 or 3
            // reads null.
            get { return Enum.GetName(typeof(Sector), _sector); }
        }

        public string Model
        {
            get { return Enum.GetName(typeof(Model), _model); }
        }

        public string CustomerName { get; }
    }
}

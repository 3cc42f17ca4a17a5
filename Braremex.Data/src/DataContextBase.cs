/*
 * Base Entity Framework context that logs generated SQL through each subclass's logger at verbose
 * level and puts every validation message into the text of validation exceptions.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;

namespace Braremex.Data
{
    public abstract class DataContextBase : DbContext
    {
        protected abstract Braremex.Common.Log Log { get; }

        protected DataContextBase(string connectionString) : base(connectionString)
        {
            RegisterLogging();
        }

        private void RegisterLogging()
        {
            // Log is read only when a message arrives, not while this constructor runs.
            Database.Log = message => { Log.Verbose(message); };
        }

        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                // One line per failed rule, across every invalid entity; the original errors still
                // travel with the new exception.
                var validationErrors = string.Join(Environment.NewLine, ex.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage));
                throw new DbEntityValidationException("Database validation error: " + validationErrors, ex.EntityValidationErrors);
            }
        }
    }
}

/*
 * Builds PurchaseSettings from a legacy database by running an embedded SQL script whose rows
 * carry a dotted property path in the first column and a value in the second. Load reads the
 * script from the assembly resources, executes it and passes the table to CreatePurchaseSettings.
 * CreatePurchaseSettings starts from a few defaults and applies rows in order through the
 * recursive reflection setter SetPropertyValue, which creates intermediate objects as it walks
 * each path.
 */
using Braremex.Data.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using System;
using System.Data;
using System.IO;
using System.Reflection;

namespace Braremex.Module.Purchasing.Application
{
    /// <summary>
    /// Implementation for loaidng legacy purchase settings
    /// </summary>
    public class LegacySettingsService : ILegacySettingsService
    {
        private readonly ISqlExecutor _sqlExecutor;

        public LegacySettingsService(ISqlExecutor sqlExecutor)
        {
            _sqlExecutor = sqlExecutor ?? throw new ArgumentNullException(nameof(sqlExecutor));
        }

        public PurchaseSettings Load()
        {
            string setupQuery = ReadQuery("Braremex.Module.Purchasing.Application.Scripts.LegacySettingsScript.sql");
            DataTable dataTable = _sqlExecutor.ExecuteToDataTable(setupQuery);
            return CreatePurchaseSettings(dataTable);
        }

        /// <summary>
        /// //take data table result and convert to purchase settings
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FrameworkException"></exception>
        private PurchaseSettings CreatePurchaseSettings(DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }
            if (dataTable.Rows.Count == 0)
            {
                throw new FrameworkException("Query did not return any data");
            }
            // Defaults are set before rows are applied, so UseMelretixWorkflow starts true but a
            // row naming that path overwrites it.
            PurchaseSettings settings = new PurchaseSettings
            {
                Authorisation = new Authorisation { UseMelretixWorkflow = true },
                WhiteLabels = new WhiteLabels()
            };
            // Rows are applied in table order, so when two rows name the same path the later one
            // wins.
            foreach (DataRow row in dataTable.Rows)
            {
                string propertyName = row[0].ToString();
                object propertyValue = row[1];
                SetPropertyValue(settings, propertyName, propertyValue);
            }
            return settings;
        }

        /// <summary>
        /// Reflection set value of a property
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private object SetPropertyValue(object source, string propName, object value)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (propName == null) throw new ArgumentNullException(nameof(propName));
            // A dotted path is split at the first dot: the inner call returns the object at the
            // first segment, creating it if null, and the rest of the path is set on that object
            // recursively. Example: Invoice.PostMultiLineVat resolves Invoice, then sets
            // PostMultiLineVat on it.
            if (propName.Contains("."))
            {
                string[] temp = propName.Split(new[] { '.' }, 2);
                return SetPropertyValue(SetPropertyValue(source, temp[0], value), temp[1], value);
            }
            PropertyInfo pi = source.GetType().GetProperty(propName);
            // Non-sealed class properties are treated as containers, created through their
            // parameterless constructor when null and returned for further descent; string is
            // sealed, so it falls through to being set.
            if (pi.PropertyType.IsClass && !pi.PropertyType.IsSealed) //string check
            {
                if (source.GetType().GetProperty(propName).GetValue(source, null) == null)
                {
                    object newObject = Activator.CreateInstance(pi.PropertyType);
                    pi.SetValue(source, newObject, null);
                    return newObject;
                }
                return pi.GetValue(source, null);
            }
            if (pi.PropertyType.IsEnum)
            {
                // Enum properties are parsed from the value's text, which may be a member name or
                // a number.
                pi.SetValue(source, Enum.Parse(pi.PropertyType, value.ToString()), null);
            }
            else
            {
                //handle some specific stuff
                if (propName == "Type" && value != null && value.ToString() != "Text" && source.GetType() == typeof(Validation))
                {
                    pi.SetValue(source, Convert.ChangeType("KeyListKey", pi.PropertyType), null);
                    source.GetType().GetProperty("Value").SetValue(source, new KeyListKey { Code = value.ToString() }, null);
                }
                else
                {
                    // All other values are converted to the property type with Convert.ChangeType
                    // before assignment; returning source lets the caller keep working on the same
                    // parent object.
                    pi.SetValue(source, Convert.ChangeType(value, pi.PropertyType), null);
                }
            }
            return source;
        }

        /// <summary>
        /// Read query - for loading against legacy database
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private string ReadQuery(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string query = null;
            // A resource name that does not match an embedded resource gives a null stream, which
            // makes the StreamReader constructor throw ArgumentNullException.
            using (Stream stream = asm.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                query = reader.ReadToEnd();
            }
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            return query;
        }
    }
}

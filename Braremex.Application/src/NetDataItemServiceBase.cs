using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Domain.Attributes;
using MELRETIXNetObjects;
using System.Reflection;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application
{
    public abstract class NetDataItemServiceBase<TEntityImplementation, TFieldIndices, TBusinessObject> : BusinessObjectServiceBase<TBusinessObject>
        where TEntityImplementation : class, new()
        where TFieldIndices : struct 
        where TBusinessObject : class, IPSFBO_Base
    {
        protected NetDataItemServiceBase(IPSFSession melretixNetSession, TBusinessObject businessObject)
            : base(melretixNetSession, businessObject)
        {

        }

        protected NetDataItemServiceBase(IPSFSession melretixNetSession, TBusinessObject businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject)
        {
            DataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        protected IStandardDataContext DataContext { get; set; }
        
        /// <summary>
        /// When overridden, will populate the provided <see cref="IPSFNetDataItem"/> with the properties from the provided entity.
        /// </summary>
        /// <param name="netDataItem">The netDataItem to populate.</param>
        /// <param name="entity">The entity to populate from.</param>
        protected virtual void PopulateNetDataItemProperties(IPSFNetDataItem netDataItem, TEntityImplementation entity)
        {
            PopulateNetDataItemProperties<TEntityImplementation>(netDataItem, entity);
        }

        /// <summary>
        /// When overridden, will populate the provided <see cref="IPSFNetDataItem"/> with the properties from the provided entity.
        /// </summary>
        /// <param name="netDataItem">The netDataItem to populate.</param>
        /// <param name="entity">The entity (typically the class that inheirts from <see cref="NetDataItemServiceBase"/>'s 
        /// <see cref="TEntityImplementation"/>) to populate from.</param>
        protected virtual void PopulateNetDataItemProperties<TEntity>(IPSFNetDataItem netDataItem, TEntity entity)
        {
            netDataItem.Session = MelretixNetSession;

            var properties = entity.GetType().GetProperties();

            var fieldIndices = typeof(TFieldIndices);
            if (!fieldIndices.IsEnum)
            {
                throw new Exception($"The type '{fieldIndices.Name}' is expected to be an enum.");
            }

            foreach (var property in properties)
            {
                if (PropertyRequiresPopulating(property))
                {
                    PopulatePropertyFromEntity(netDataItem, property, entity);
                    continue;
                }

                var fieldIndex = property.GetCustomAttributes<FieldIndexAttribute>().ToList();

                if (!fieldIndex.Any())
                {
                    continue;
                }

                // We found a property which is mapped to a field in the net data item.
                var value = property.GetValue(entity);

                var melretixIndex = fieldIndex.First();

                var indexItem = Enum.Parse(fieldIndices, melretixIndex.Index.ToString());
                if(indexItem != null)
                    netDataItem.SetValue((int)indexItem, value);
            }
        }

        /// <summary>
        /// When overridden, will convert the provided <see cref="IPSFNetDataList"/> to a <see cref="List{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type to convert each item to.</typeparam>
        /// <param name="netDataList"></param>
        /// <returns></returns>
        protected virtual List<T> ConvertFromNetDataList<T>(IPSFNetDataList netDataList) where T : class, new()
        {
            var list = new List<T>();

            foreach (IPSFNetDataItem netDataItem in netDataList)
            {
                var item = ConvertFromNetDataItem<T>(netDataItem);

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// When overridden, will convert the provided <see cref="IPSFNetDataItem"/> to its strongly typed <see cref="TEntity"/>.
        /// </summary>
        /// <typeparam name="T">The type to convert the item to.</typeparam>
        /// <param name="netDataItem">The item to convert from.</param>
        /// <returns>The NetDataItem as the typed entity.</returns>
        protected virtual T ConvertFromNetDataItem<T>(IPSFNetDataItem netDataItem) where T : class, new()
        {
            var entity = new T();

            var properties = entity.GetType().GetProperties();

            var fieldIndices = typeof(TFieldIndices);
            if (!fieldIndices.IsEnum)
            {
                throw new Exception($"The type '{fieldIndices.Name}' is expected to be an enum.");
            }

            foreach (var property in properties)
            {
                //Certain properties require special population.
                if (PropertyRequiresPopulating(property))
                {
                    PopulatePropertyFromNetDataItem(entity, property, netDataItem);
                    continue;
                }

                var fieldIndex = property.GetCustomAttributes<FieldIndexAttribute>().ToList();

                if (!fieldIndex.Any())
                {
                    continue;
                }

                // We found a property which is mapped to a field in the net data item.
                var melretixIndex = fieldIndex.First();

                var indexItem = Enum.Parse(fieldIndices, melretixIndex.Index.ToString());
                if (indexItem != null)
                {
                    try
                    {
                        var value = netDataItem.Value((int)indexItem);

                        if (value == null || value == DBNull.Value)
                        {
                            if (!property.PropertyType.IsValueType)
                            {
                                property.SetValue(entity, null);
                            }
                            continue;
                        }

                        // Handle nullable types. They will need to be converted back down to their correct value.
                        var convertType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        var finalTypedValue = Convert.ChangeType(value, convertType);

                        // Actually set the value on the entity.
                        property.SetValue(entity, finalTypedValue);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"An exception occurred while converting net data item property '{indexItem}' to the property '{property.Name}' on type {entity.GetType().Name}");

                        throw;
                    }
                }
            }
            
            return entity;
        }
        
        /// <summary>
        /// Ensures that the supplied business object result indicates success; throws a <see cref="BusinessObjectException"/> otherwise.
        /// </summary>
        /// <param name="statusUpdateResult">The result of a business object operation.</param>
        /// <exception cref="BusinessObjectException">If the business object operation was not successful.</exception>
        protected void EnsureBusinessObjectSuccess(MELRETIXBusinessObjectBase.StatusUpdateResult statusUpdateResult)
        {
            if (statusUpdateResult == MELRETIXBusinessObjectBase.StatusUpdateResult.FUR_Success) { return; }

            throw new BusinessObjectException(BusinessObject.Errors?.ToString(Environment.NewLine));
        }

        protected ValidationResult CreateValidationResult(MELRETIXBusinessObjectBase.StatusUpdateResult statusUpdateResult)
        {
            var validationResult = new ValidationResult()
            {
                Outcome = statusUpdateResult
            };

            if (statusUpdateResult == MELRETIXBusinessObjectBase.StatusUpdateResult.FUR_Success) { return validationResult; }

            var errorCount = BusinessObject.Errors.ErrorCount;
            if (errorCount > 0)
            {
                var errors = new List<ValidationError>();
                for (int i = 1; i <= errorCount; i++)
                {
                    MELRETIXErrors.MELRETIXErrorMsg errorMessage = BusinessObject.Errors.ErrorMsg(i);
                    errors.Add(new ValidationError() 
                    {
                        Code = errorMessage.Code,
                        Message = errorMessage.Text
                    });
                }
                validationResult.Errors = errors;
            }
            return validationResult;
        }

        /// <summary>
        /// Certain entities are captured within entities themselves; examples are comments and 
        /// a list of user defined fields. These are typically suffixed with ':%%' in the net data item, so 
        /// to populate these entities we need to request the field index within the item itself.
        /// </summary>
        /// <param name="property">The property to test.</param>
        private bool PropertyRequiresPopulating(PropertyInfo property)
        {
            var propertiesThatNeedToBePopulated = new[]
            {
                typeof(Domain.Accounting.Comment),
                typeof(List<Domain.Accounting.AccountUserfieldValue>)
            };

            return propertiesThatNeedToBePopulated.Contains(property.PropertyType);
        }

        /// <summary>
        /// Populates the provided property in the provided entity from the provided NetDataItem.
        /// Certain properties can not be populated with just a field index, so this method allows us to populate 
        /// embedded collections and other objects.
        /// </summary>
        /// <param name="netDataItem">The data item to populate from.</param>
        /// <param name="property">The property to populate.</param>
        /// <param name="entity">The entity from the property, which we will be populating with the embedded entities.</param>
        private void PopulatePropertyFromNetDataItem<T>(T entity, PropertyInfo property, IPSFNetDataItem netDataItem)
        {
            if (property.GetGetMethod().IsVirtual)
            {
                return;
            }

            if (property.PropertyType == typeof(Domain.Accounting.Comment))
            {
                var commentItem = netDataItem.AssocItem(DataTypes.DataType_Comms);
                if (commentItem == null)
                {
                    return;
                }

                var comment = ConvertFromNetDataItem<Domain.Accounting.Comment>(commentItem);

                property.SetValue(entity, comment);
            } 
            else if (property.PropertyType == typeof(List<Domain.Accounting.AccountUserfieldValue>))
            {
                var userFieldList = netDataItem.AssocList(DataTypes.DataType_UserfieldValue);

                if (userFieldList == null)
                {
                    return;
                }

                var userFieldValues = new List<Domain.Accounting.AccountUserfieldValue>();

                foreach (IPSFNetDataItem userFieldItem in userFieldList)
                {
                    userFieldValues.Add(ConvertFromNetDataItem<Domain.Accounting.AccountUserfieldValue>(userFieldItem));
                }
                
                property.SetValue(entity, userFieldValues);
            }
        }

        /// <summary>
        /// Certain entities are captured within entities themselves; examples are comments and 
        /// a list of user defined fields. These are typically suffixed with ':%%' in the net data item, so 
        /// to populate these entities we need to request the field index within the item itself.
        /// Populates the provided property from the entity.
        /// </summary>
        /// <param name="netDataItem"></param>
        /// <param name="property">The property to populate.</param>
        /// <param name="entity">The entity from the property, which we will be populating with the embedded entities.</param>
        private void PopulatePropertyFromEntity<T>(IPSFNetDataItem netDataItem, PropertyInfo property, T entity)
        {
            if (!netDataItem.HasSession)
            {
                return;
            }

            if (property.PropertyType == typeof(Domain.Accounting.Comment))
            {
                var comment = property.GetValue(entity);

                if (comment == null)
                {
                    return;
                }
                
                var commentItem = netDataItem.AssocItem(DataTypes.DataType_Comms);

                PopulateNetDataItemProperties(commentItem, comment);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing data context");
                DataContext?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

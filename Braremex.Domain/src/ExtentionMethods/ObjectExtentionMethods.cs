/*
 * Copies values between two objects by reflection, one public property at a time, wherever the
 * source and destination share a property name.
 */
using System.Linq;
using System.Reflection;

namespace Braremex.Domain.ExtentionMethods
{
    public static class ObjectExtentionMethods
    {
        public static void SetMatchingPropertyValues(this object destinationObject, object sourceObject)
        {
            // A null source leaves the destination unchanged. A null destination throws when its
            // type is read.
            if (sourceObject == null)
            {
                return;
            }

            var destinationProperties = destinationObject.GetType().GetProperties();
            var sourceProperties = sourceObject.GetType().GetProperties();
            for (var i = 0; i < sourceProperties.Length; i++)
            {
                var sourceProperty = sourceProperties[i];
                // Names are matched case-sensitively and types are not compared, so a same-named
                // property of another type, or a read-only destination property, makes SetValue
                // throw.
                var destinationProperty = destinationProperties.SingleOrDefault(x => x.Name == sourceProperty.Name);
                if (destinationProperty != null)
                {
                    var value = sourceProperty.GetValue(sourceObject);
                    destinationProperty.SetValue(destinationObject, value);
                }
            }
        }
    }
}

/*
 * Newtonsoft.Json converter that asks a supplied factory for each instance of T during
 * deserialization, then fills that instance from the JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELRETIX.DependencyResolver.WebApi
{
    public class JsonTypeResolver<T> : CustomCreationConverter<T>
    {
        private readonly Func<Type, object> _createInstanceFunction;

        public JsonTypeResolver(Func<Type, object> createInstanceFunction)
        {
            if (createInstanceFunction == null)
                throw new ArgumentNullException(nameof(createInstanceFunction));
            _createInstanceFunction = createInstanceFunction;
        }

        public override T Create(Type objectType)
        {
            return (T)_createInstanceFunction(objectType);
        }

        /// <summary>
        /// A JSON null returns null without calling the factory. Otherwise the factory's object is
        /// cast to T and populated in place, so values it already holds stay unless the JSON sets
        /// them. A factory result that isn't a T throws InvalidCastException.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var instance = Create(objectType);
            serializer.Populate(reader, instance);
            return instance;
        }
    }
}

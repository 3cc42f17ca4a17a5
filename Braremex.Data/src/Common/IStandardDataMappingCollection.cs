using System;
using System.Collections.Generic;

namespace Braremex.Data.Common
{
    /// <summary>
    /// The company database mappings the context builds its model from.
    /// </summary>
    public interface IStandardDataMappingCollection
    {
        List<Type> GetEntityConfigurationsTypes();
    }
}

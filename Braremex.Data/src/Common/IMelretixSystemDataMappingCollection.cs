using System;
using System.Collections.Generic;

namespace Braremex.Data.Common
{
    /// <summary>
    /// The system database mappings the context builds its model from.
    /// </summary>
    public interface IMelretixSystemDataMappingCollection
    {
        List<Type> GetEntityConfigurationsTypes();
    }
}

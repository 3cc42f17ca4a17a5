/*
 * Entity Framework interceptor that, before each reader command runs, retypes NVarChar parameters
 * as VarChar, so string arguments go to SQL Server as non-Unicode; non-query and scalar commands
 * are not touched.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;

namespace Braremex.Data.Standard
{
    public class NVarcharConverterInterceptor : DbCommandInterceptor
    {
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            foreach (SqlParameter parameter in command.Parameters)
            {
                if (parameter.SqlDbType == System.Data.SqlDbType.NVarChar)
                {
                    parameter.SqlDbType = System.Data.SqlDbType.VarChar;

                    if (parameter.Value != null)
                    {
                        var s = parameter.Value as string;
                        // Size fits the string, e.g. "abc" gives 3; a non-string value gives 0.
                        parameter.Size = s?.Length ?? 0;
                    }
                }
            }
        }
    }
}

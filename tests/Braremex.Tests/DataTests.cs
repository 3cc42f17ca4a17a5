using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using Braremex.Data.Standard;
using Xunit;

namespace Braremex.Tests
{
    public class DataTests
    {
        [Fact]
        public void NVarcharConverterInterceptor_SendsTextParametersAsVarChar()
        {
            // Company tables use VARCHAR columns; EF sends strings as NVARCHAR unless the interceptor
            // of StandardDataContextConfiguration rewrites them before the reader runs.
            var command = new SqlCommand("SELECT 1");
            var text = command.Parameters.Add(new SqlParameter("@p0", SqlDbType.NVarChar, 4000) { Value = "ACME" });
            var number = command.Parameters.Add(new SqlParameter("@p1", SqlDbType.Int) { Value = 7 });

            new NVarcharConverterInterceptor().ReaderExecuting(command, new DbCommandInterceptionContext<DbDataReader>());

            Assert.Equal(SqlDbType.VarChar, text.SqlDbType);
            Assert.Equal(4, text.Size);
            Assert.Equal(SqlDbType.Int, number.SqlDbType);
        }
    }
}

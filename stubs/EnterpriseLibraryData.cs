// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data (the data access block, not served by any
// registry here). As the block does, a stored procedure's parameters are discovered from the
// database and the values are assigned to them in order; trailing parameters left out get NULL,
// so the procedure applies its own default. Every call runs through the SqlClient stand-in.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    public class Database
    {
        private readonly string strConnectionString;

        internal Database(string connectionString)
        {
            strConnectionString = connectionString;
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            return Run(storedProcedureName, parameterValues, cmd => cmd.ExecuteNonQuery());
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            return Run(storedProcedureName, parameterValues, cmd => cmd.ExecuteDataSet());
        }

        public object ExecuteScalar(string storedProcedureName, params object[] parameterValues)
        {
            return Run(storedProcedureName, parameterValues, cmd => cmd.ExecuteScalar());
        }

        private T Run<T>(string strProcedure, object[] arrValues, Func<SqlCommand, T> execute)
        {
            using (SqlConnection connection = new SqlConnection(strConnectionString))
            using (SqlCommand command = new SqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT COUNT(*) FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE'";
                command.Parameters.AddWithValue("@name", strProcedure);
                int iCount = Convert.ToInt32(command.ExecuteScalar());
                if (arrValues.Length > iCount)
                {
                    throw new InvalidOperationException("The number of parameters does not match number of values for stored procedure " + strProcedure + ".");
                }

                command.Parameters.Clear();
                for (int i = 0; i < iCount; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, i < arrValues.Length && arrValues[i] != null ? arrValues[i] : DBNull.Value);
                }
                command.CommandText = "Exec " + strProcedure + " " + string.Join(", ", Enumerable.Range(0, iCount).Select(i => "@p" + i));
                return execute(command);
            }
        }
    }
}

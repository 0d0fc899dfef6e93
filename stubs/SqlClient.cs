// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so these classes hand on to
// MariaDB through MySqlConnector. T-SQL text of the form "Exec name args" runs as "CALL name(args)"
// with the same parameters, so the callers' SQL stays as written.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection objConnection = new MySqlConnection();

        public SqlConnection()
        {
        }

        public SqlConnection(string connectionString)
        {
            objConnection.ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return objConnection.ConnectionString; }
            set { objConnection.ConnectionString = value; }
        }

        public ConnectionState State
        {
            get { return objConnection.State; }
        }

        public void Open()
        {
            objConnection.Open();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(objConnection.BeginTransaction());
        }

        public void Close()
        {
            objConnection.Close();
        }

        public void Dispose()
        {
            objConnection.Dispose();
        }
    }

    public class SqlTransaction
    {
        internal readonly MySqlTransaction objTransaction;

        internal SqlTransaction(MySqlTransaction transaction)
        {
            objTransaction = transaction;
        }

        public void Commit()
        {
            objTransaction.Commit();
        }

        public void Rollback()
        {
            objTransaction.Rollback();
        }
    }

    public class SqlParameterCollection
    {
        internal readonly MySqlParameterCollection objParameters;

        internal SqlParameterCollection(MySqlParameterCollection parameters)
        {
            objParameters = parameters;
        }

        public void Clear()
        {
            objParameters.Clear();
        }

        public void AddWithValue(string parameterName, object value)
        {
            objParameters.AddWithValue(parameterName, value);
        }
    }

    public class SqlCommand : IDisposable
    {
        private static readonly Regex rxExec = new Regex(@"^\s*Exec\s+(\w+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly MySqlCommand objCommand = new MySqlCommand();
        private SqlConnection objConnection;
        private SqlTransaction objTransaction;

        public SqlCommand()
        {
            Parameters = new SqlParameterCollection(objCommand.Parameters);
        }

        public SqlConnection Connection
        {
            get { return objConnection; }
            // Setting null throws here, while SqlCommand accepts null.
            set { objConnection = value; objCommand.Connection = value.objConnection; }
        }

        public SqlTransaction Transaction
        {
            get { return objTransaction; }
            // Null throws here too, which SqlCommand allows.
            set { objTransaction = value; objCommand.Transaction = value.objTransaction; }
        }

        public int CommandTimeout
        {
            get { return objCommand.CommandTimeout; }
            set { objCommand.CommandTimeout = value; }
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Kept but ignored: StoredProcedure does not make CommandText a procedure name here,
        /// unlike SqlCommand; only text of the form Exec name args is rewritten.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;

        public SqlParameterCollection Parameters { get; }

        public int ExecuteNonQuery()
        {
            Prepare();
            return objCommand.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            Prepare();
            return objCommand.ExecuteScalar();
        }

        /// <summary>
        /// One table a result set, for the data block's ExecuteDataSet.
        /// </summary>
        internal DataSet ExecuteDataSet()
        {
            Prepare();
            DataSet dsResult = new DataSet();
            using (MySqlDataReader reader = objCommand.ExecuteReader())
            {
                while (!reader.IsClosed)
                {
                    DataTable dtResult = new DataTable();
                    dtResult.Load(reader);
                    dsResult.Tables.Add(dtResult);
                }
            }
            return dsResult;
        }

        private void Prepare()
        {
            Match m = rxExec.Match(CommandText);
            // "Exec p @a, @b" becomes "CALL p(@a, @b)"; any other text goes to MariaDB unchanged,
            // so T-SQL outside that form is not translated.
            objCommand.CommandText = m.Success ? "CALL " + m.Groups[1].Value + "(" + m.Groups[2].Value + ")" : CommandText;
        }

        public void Dispose()
        {
            objCommand.Dispose();
        }
    }

    public class SqlBulkCopyColumnMappingCollection
    {
        internal readonly List<KeyValuePair<string, string>> lstMappings = new List<KeyValuePair<string, string>>();

        public void Add(string sourceColumn, string destinationColumn)
        {
            lstMappings.Add(new KeyValuePair<string, string>(sourceColumn, destinationColumn));
        }
    }

    /// <summary>
    /// Inserts each row's mapped columns as parameters, one row at a time; BatchSize is kept as set.
    /// </summary>
    public class SqlBulkCopy
    {
        private readonly string strConnectionString;

        public SqlBulkCopy(string connectionString)
        {
            strConnectionString = connectionString;
        }

        public string DestinationTableName { get; set; }

        public SqlBulkCopyColumnMappingCollection ColumnMappings { get; } = new SqlBulkCopyColumnMappingCollection();

        public int BulkCopyTimeout { get; set; }

        /// <summary>
        /// Ignored: rows go as separate inserts with no transaction, whereas SqlBulkCopy sends them
        /// in batches of this size.
        /// </summary>
        public int BatchSize { get; set; }

        public void WriteToServer(DataTable table)
        {
            List<KeyValuePair<string, string>> lstMappings = ColumnMappings.lstMappings;
            // With no mappings, SqlBulkCopy matches columns by position; here the column list
            // comes out empty.
            string strInsert = "INSERT INTO " + DestinationTableName + " (" + string.Join(", ", lstMappings.Select(m => m.Value))
                + ") VALUES (" + string.Join(", ", lstMappings.Select((m, i) => "@c" + i)) + ")";
            using (MySqlConnection connection = new MySqlConnection(strConnectionString))
            {
                connection.Open();
                foreach (DataRow row in table.Rows)
                {
                    using (MySqlCommand command = new MySqlCommand(strInsert, connection))
                    {
                        command.CommandTimeout = BulkCopyTimeout;
                        for (int i = 0; i < lstMappings.Count; i++)
                        {
                            command.Parameters.AddWithValue("@c" + i, row[lstMappings[i].Key]);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public void Close()
        {
        }
    }
}

// Stand-in for System.Data.OleDb with the Jet provider, which does not run here: only the members
// that DataAccess calls. The database file named by "Data Source=" in the connection string is an
// SQLite file, reached through Mono.Data.Sqlite. It keeps what DataAccess relies on of Jet: an
// IDENTITY column is an autonumber (not a key) that an insert leaving it out gets, SELECT
// @@IDENTITY gives the connection's last one, "?" placeholders bind by position, and a filled
// table gets Jet's column types (IDENTITY Int32, NUMBER Double, TEXT and MEMO String).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        private string fileName;
        internal SqliteConnection Sqlite;
        internal int LastIdentity;

        public OleDbConnection(string connectionString)
        {
            fileName = DataSource(connectionString);
        }

        /// <summary>
        /// The file named by "Data Source=" in a connection string.
        /// </summary>
        internal static string DataSource(string connectionString)
        {
            return Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// Like Jet, refuses a missing file and a connection that is already open.
        /// </summary>
        public void Open()
        {
            if (Sqlite != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            if (!IO.File.Exists(fileName))
            {
                throw new IO.FileNotFoundException("Could not find file '" + fileName + "'.", fileName);
            }
            Sqlite = new SqliteConnection("Data Source=" + fileName + ";Version=3");
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Close();
                Sqlite = null;
            }
        }

        /// <summary>
        /// Tables: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME and TABLE_TYPE ("TABLE") of the user
        /// tables. Columns: TABLE_NAME and COLUMN_NAME of the table named third in restrictions.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable schemaTable = new DataTable();
            if (schema == OleDbSchemaGuid.Tables)
            {
                schemaTable.Columns.Add("TABLE_CATALOG");
                schemaTable.Columns.Add("TABLE_SCHEMA");
                schemaTable.Columns.Add("TABLE_NAME");
                schemaTable.Columns.Add("TABLE_TYPE");
                foreach (string table in tableNames())
                {
                    schemaTable.Rows.Add(null, null, table, "TABLE");
                }
            }
            else
            {
                schemaTable.Columns.Add("TABLE_NAME");
                schemaTable.Columns.Add("COLUMN_NAME");
                foreach (DataRow column in TableInfo((string)restrictions[2]).Rows)
                {
                    schemaTable.Rows.Add(restrictions[2], column["name"]);
                }
            }
            return schemaTable;
        }

        /// <summary>
        /// "Indexes": TABLE_NAME, COLUMN_NAME and PRIMARY_KEY of every declared primary key column.
        /// </summary>
        public DataTable GetSchema(string collectionName)
        {
            DataTable indexes = new DataTable();
            indexes.Columns.Add("TABLE_NAME");
            indexes.Columns.Add("COLUMN_NAME");
            indexes.Columns.Add("PRIMARY_KEY", typeof(bool));
            foreach (string table in tableNames())
            {
                foreach (DataRow column in TableInfo(table).Rows)
                {
                    if (Convert.ToInt32(column["pk"]) > 0)
                    {
                        indexes.Rows.Add(table, column["name"], true);
                    }
                }
            }
            return indexes;
        }

        private List<string> tableNames()
        {
            List<string> names = new List<string>();
            foreach (DataRow row in Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name").Rows)
            {
                names.Add((string)row[0]);
            }
            return names;
        }

        /// <summary>
        /// PRAGMA table_info: name, type (as declared) and pk of each column.
        /// </summary>
        internal DataTable TableInfo(string table)
        {
            return Query("PRAGMA table_info([" + table + "])");
        }

        internal DataTable Query(string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, Sqlite))
            {
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }
    }

    public class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName;
        public object Value;
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
    }

    public class OleDbCommand
    {
        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbCommand(string commandText) : this()
        {
            CommandText = commandText;
        }

        public OleDbCommand(string commandText, OleDbConnection connection) : this(commandText)
        {
            Connection = connection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        /// <summary>
        /// The command for SQLite: MEMO columns are TEXT, and the parameters bind by position.
        /// </summary>
        private SqliteCommand sqliteCommand()
        {
            if (Connection.Sqlite == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            SqliteCommand command = new SqliteCommand(Regex.Replace(CommandText, @"\bMEMO\b", "TEXT"), Connection.Sqlite);
            foreach (OleDbParameter parameter in Parameters)
            {
                command.Parameters.Add(new SqliteParameter { Value = parameter.Value });
            }
            return command;
        }

        /// <summary>
        /// After an insert into a table with an IDENTITY column, a row that was given no value
        /// there gets one more than the column's highest, and the connection keeps the row's value.
        /// </summary>
        public int ExecuteNonQuery()
        {
            int rowsChanged;
            using (SqliteCommand command = sqliteCommand())
            {
                rowsChanged = command.ExecuteNonQuery();
            }
            Match insert = Regex.Match(CommandText, @"^\s*INSERT\s+INTO\s+\[?([^\]\(]+?)\]?\s*\(", RegexOptions.IgnoreCase);
            if (insert.Success)
            {
                string table = insert.Groups[1].Value;
                foreach (DataRow column in Connection.TableInfo(table).Rows)
                {
                    if ((string)column["type"] == "IDENTITY")
                    {
                        string name = "[" + column["name"] + "]";
                        Connection.Query("UPDATE [" + table + "] SET " + name + " = (SELECT IFNULL(MAX(" + name + "), 0) + 1 FROM [" + table + "]) WHERE rowid = last_insert_rowid() AND " + name + " IS NULL");
                        Connection.LastIdentity = Convert.ToInt32(Connection.Query("SELECT " + name + " FROM [" + table + "] WHERE rowid = last_insert_rowid()").Rows[0][0]);
                    }
                }
            }
            return rowsChanged;
        }

        public OleDbDataReader ExecuteReader()
        {
            DataTable result = new DataTable();
            Match identity = Regex.Match(CommandText, @"SELECT\s+@@IDENTITY(?:\s+AS\s+(\w+))?", RegexOptions.IgnoreCase);
            if (identity.Success)
            {
                result.Columns.Add(identity.Groups[1].Success ? identity.Groups[1].Value : "Expr1000", typeof(int));
                result.Rows.Add(Connection.LastIdentity);
            }
            else
            {
                Fill(result);
            }
            return new OleDbDataReader(result.CreateDataReader());
        }

        /// <summary>
        /// Fills the table with Jet's column types for the declared types.
        /// </summary>
        internal void Fill(DataTable dataTable)
        {
            using (SqliteCommand command = sqliteCommand())
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string declaredType = reader.GetDataTypeName(i).ToUpperInvariant();
                    Type type = declaredType == "IDENTITY" ? typeof(int) : declaredType == "NUMBER" ? typeof(double) : typeof(string);
                    dataTable.Columns.Add(reader.GetName(i), type);
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        values[i] = value == DBNull.Value ? value : Convert.ChangeType(value, dataTable.Columns[i].DataType, Globalization.CultureInfo.InvariantCulture);
                    }
                    dataTable.Rows.Add(values);
                }
            }
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            SelectCommand.Fill(dataTable);
            return dataTable.Rows.Count;
        }
    }

    public class OleDbDataReader
    {
        private DataTableReader reader;

        internal OleDbDataReader(DataTableReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }
    }
}

// Stand-in for the ADOX and ADODB COM libraries, which do not run here: only the members that
// DataAccess calls, to create a database file and to rename tables and columns. The database is
// the SQLite file of the OLE DB stand-in (stubs/Jet/OleDb.cs).
using Mono.Data.Sqlite;

namespace ADODB
{
    public class Connection
    {
        internal string ConnectionString;

        public void Open(string connectionString, string userId, string password, int options)
        {
            ConnectionString = connectionString;
        }

        public void Close()
        {
            ConnectionString = null;
        }
    }

    public class ConnectionClass : Connection
    {
    }
}

namespace ADOX
{
    public class Catalog
    {
        /// <summary>
        /// An ADODB.Connection whose database Tables renames in, or null.
        /// </summary>
        public object ActiveConnection { get; set; }

        /// <summary>
        /// Makes an empty database file.
        /// </summary>
        public void Create(string connectionString)
        {
            SqliteConnection.CreateFile(System.Data.OleDb.OleDbConnection.DataSource(connectionString));
        }

        public Tables Tables
        {
            get { return new Tables(((ADODB.Connection)ActiveConnection).ConnectionString); }
        }

        /// <summary>
        /// Runs one statement on the database file.
        /// </summary>
        internal static void Execute(string connectionString, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + System.Data.OleDb.OleDbConnection.DataSource(connectionString) + ";Version=3"))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    public class CatalogClass : Catalog
    {
    }

    public class Tables
    {
        private string connectionString;

        internal Tables(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public Table this[string name]
        {
            get { return new Table { connectionString = connectionString, name = name }; }
        }
    }

    public class Table
    {
        internal string connectionString;
        internal string name;

        /// <summary>
        /// Setting it renames the table.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                Catalog.Execute(connectionString, "ALTER TABLE [" + name + "] RENAME TO [" + value + "]");
                name = value;
            }
        }

        public Columns Columns
        {
            get { return new Columns(this); }
        }
    }

    public class TableClass : Table
    {
    }

    public class Columns
    {
        private Table table;

        internal Columns(Table table)
        {
            this.table = table;
        }

        public Column this[string name]
        {
            get { return new Column { table = table, name = name }; }
        }
    }

    public class Column
    {
        internal Table table;
        internal string name;

        /// <summary>
        /// Setting it renames the column.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                Catalog.Execute(table.connectionString, "ALTER TABLE [" + table.name + "] RENAME COLUMN [" + name + "] TO [" + value + "]");
                name = value;
            }
        }
    }
}

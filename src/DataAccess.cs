/*
 * Wraps an Access database file reached through the Jet OLE DB provider, where each tree is a
 * table whose rows carry NodeID and ParentNodeID besides TEXT or NUMBER value columns. Setting
 * Filename builds the connection string and a fresh connection. Most methods then act on
 * CurrentTablename through that one connection, which the caller opens, except CreateTable with a
 * column list, which opens it itself. GetTableAsDataTable loads a table and records in
 * IsAutoIncrement whether NodeID is its primary key; the parameterless overload also keeps the
 * copy in DataTable and rebuilds ColumnIndexToDataType, the position-to-type map that ConvertType,
 * InsertRow and UpdateRow depend on. Per-table key/value settings live in a companion table named
 * "@@PROP@@" plus the table name, cached by GetProperty and SetProperty and hidden by GetTables on
 * request.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Data.OleDb;
using System.Linq;

namespace MELNORA
{
    public class DataAccess
    {
        /// <summary>
        /// Set only through ConnectionString or Filename; also handed to ADOX and ADODB when they
        /// open their own connections.
        /// </summary>
        private String connectionString;
        /// <summary>
        /// The single OLE DB connection every OleDbCommand here runs on; replaced whenever
        /// ConnectionString is set.
        /// </summary>
        private OleDbConnection dbConnection;
        private String filename;
        /// <summary>
        /// Target of the parameterless operations such as InsertRow(DataRow), UpdateRow, DeleteRow,
        /// AddColumn and the property lookups.
        /// </summary>
        private String currentTablename;
        /// <summary>
        /// In-memory copy of a table, set by GetTableAsDataTable() and CreateTable;
        /// InsertDataTableRow, UpdateDataTableRow and DeleteDataTableRow edit it without touching
        /// the database.
        /// </summary>
        private DataTable dataTable;
        /// <summary>
        /// Cache of the current table's property table; null means not yet loaded, and
        /// ClearAllProperties resets it to force a reread.
        /// </summary>
        private DataTable propertiesDataTable;
        /// <summary>
        /// True when the table last read by GetTableAsDataTable has NodeID as its primary key;
        /// InsertRow then leaves NodeID to the database.
        /// </summary>
        private bool isAutoIncrement;
        /// <summary>
        /// Maps column position to .NET type name, e.g. 0 to "Int32" and 2 to "String"; ConvertType
        /// looks values up by position, so the map must follow the column order of rows passed to
        /// InsertRow and UpdateRow.
        /// </summary>
        public Dictionary<int, string> ColumnIndexToDataType;

        //Define properties for encapsulation
        public string ConnectionString
        {
          get
          {
             return this.connectionString;
          }
          set
          {
             this.connectionString = value;
             // Each set replaces the connection with a new, unopened one, so OpenConnection is
             // needed again before running commands.
             this.dbConnection = new OleDbConnection(this.connectionString);
          }
        }
        
        public OleDbConnection DbConnection
        {
           get
           {
              return this.dbConnection;
           }
        }
 
        /// <summary>
        /// Filename property. Should always use full path.
        /// </summary>
      public string Filename
      {
         get
         {
            return this.filename;
         }
         set
         {
            // The file name goes into the connection string as given, and the ConnectionString
            // setter then rebuilds dbConnection.
            this.filename = value;
            //Calculate ConnectionString based on filename
            this.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.filename + ";Jet OLEDB:Engine Type=5";
         }
      }

      public string CurrentTablename
      {
         get{return this.currentTablename;}
         set
         {
            this.currentTablename = value;
         }
      }
      
      /// <summary>
      /// Contents of the current table.
      /// </summary>
      public DataTable DataTable
      {
         get{return this.dataTable;}
         set { this.dataTable = value; }
      }

      public bool IsAutoIncrement
      {
          get { return this.isAutoIncrement; }
          set { this.isAutoIncrement = value; }
      }

        /// <summary>
        /// Gets the real tables (excluding system tables) in the current database
        /// </summary>
        public DataTable GetTables(bool excludeMELNORATables)
        {
            // The restriction array filters catalog, schema, table name and table type; asking
            // only for TABLE leaves out system tables and views.
            DataTable allTables = dbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new
                                                                                        object[] {null, null, null, "TABLE"});

            // Clone copies the schema-rowset columns without rows, so matching rows can be
            // imported one by one.
            DataTable realTables = allTables.Clone();

            foreach (DataRow aRow in allTables.Rows)
            {
                if(excludeMELNORATables)
                {
                    // Column 2 of the Tables rowset is TABLE_NAME; names starting with @@, such as
                    // the @@PROP@@ property tables, are dropped.
                    if (!aRow[2].ToString().StartsWith("@@"))
                    {
                        realTables.ImportRow(aRow);
                    }
                }
                else
                {
                    realTables.ImportRow(aRow);
                }
            }
            return realTables;
        }

        public bool TableExists(string tablename)
        {
            bool isExists = false;

            // Passes false so @@ property tables count too, which SetProperty and DropTable rely
            // on; the name comparison is exact and case-sensitive.
            foreach (DataRow aRow in GetTables(false).Rows)
            {
                if ((string)aRow[2] == tablename)
                {
                    isExists = true;
                }
            }

            return isExists;        
        }

      /// <summary>
      /// Gets the current table as a DataTable. The representation consists of NodeID, ParentNodeID and
      /// the value columns of the table.
      /// </summary>
      public DataTable GetTableAsDataTable()
      {
        // Loads through the named overload, which also sets isAutoIncrement for this table.
        DataTable newDataTable = GetTableAsDataTable(currentTablename);
        DataTable = newDataTable;
        // The map ends up keyed 0..n-1 by the loaded columns, e.g. {0: Int32, 1: Int32, 2: String}
        // for NodeID, ParentNodeID and one text column.
        populateColumnIndexToDataType();
        ColumnIndexToDataType = new Dictionary<int, string>();
        
        for (int i=0;i<DataTable.Columns.Count; ++i)
        {
            ColumnIndexToDataType[i] = DataTable.Columns[i].DataType.Name;
        }

        return newDataTable;
      }

      /// <summary>
      /// Reads the dataTable field's columns, so it must run after dataTable is assigned.
      /// </summary>
      private void populateColumnIndexToDataType()
      {
          ColumnIndexToDataType = new Dictionary<int, string>();

          for (int i = 0; i < DataTable.Columns.Count; ++i)
          {
              ColumnIndexToDataType[i] = DataTable.Columns[i].DataType.Name;
          }
      }

      /// <summary>
      /// Get any table as a DataTable object
      /// </summary>
      public DataTable GetTableAsDataTable(String tablename)
      {
        DataTable schemaTable = dbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] {null, null, tablename});

        // Reset on every load, including property tables read by GetProperty, so InsertRow follows
        // whichever table was loaded most recently.
        isAutoIncrement = false;
        DataTable indexes = dbConnection.GetSchema("Indexes");
        // Single quotes are doubled so a name containing ' stays inside the Select filter's
        // literal; a null name is treated as empty.
        DataRow[] rows = indexes.Select("TABLE_NAME = '" + (tablename ?? "").Replace("'", "''") + "' AND PRIMARY_KEY = True");
        // Only the first primary-key index row is checked, and its column must be NodeID.
        if(rows.Count() > 0)
        {
            string pkName = rows[0]["COLUMN_NAME"].ToString();
            if(pkName == "NodeID")
            {
                isAutoIncrement = true;
            }
        }

        OleDbDataAdapter da = new OleDbDataAdapter();
        // Brackets let names with spaces through; SELECT * keeps the table's own column order,
        // which later drives ColumnIndexToDataType.
        da.SelectCommand = new OleDbCommand("SELECT * FROM [" + tablename + "]", dbConnection);
        DataTable newDataTable = new DataTable();
        // Fill opens and closes a closed connection itself and leaves an open one open.
        da.Fill(newDataTable);
        return newDataTable;
      }

        /// <summary>
        /// Creates an empty Access database. Should only be needed when Access database is not bundled with the program and should never
        /// be used in a bundled executable (ie. development only)
        /// </summary>
        /// <param name="tableName">
        /// Top level node
        /// </param>
        public void CreateDatabase(String tableName)
        {
            // Any existing file at Filename is deleted, so its contents are lost.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            ADOX.Catalog cat = new ADOX.CatalogClass();
            // Create makes a new empty database file from the Jet connection string built by
            // Filename.
            cat.Create(connectionString);
            // Clearing ActiveConnection detaches the catalog from the connection Create opened.
            cat.ActiveConnection = null;
        }

      /// <summary>
      /// Creates the table based on information in a list.
      /// </summary>
      public void CreateTable(String tableName, List<string> columnNames)
      {
        OleDbCommand cmdCreate = new OleDbCommand();
        string columns = "";

        // Every listed column becomes TEXT with its name trimmed, e.g. ["Name ", "Colour"] gives
        // "[Name] TEXT,[Colour] TEXT," before the trailing comma is trimmed.
        foreach (string columnName in columnNames)
        {
          columns = columns + "[" + columnName.Trim() + "] TEXT,";
        }

        // This overload opens the connection itself, so the connection must be closed on entry;
        // Open on an open OleDbConnection throws.
        dbConnection.Open();
        cmdCreate.Connection = dbConnection;
        // NodeID and ParentNodeID always precede the listed columns, giving e.g. CREATE TABLE [T]
        // (NodeID IDENTITY, ParentNodeID NUMBER, [Name] TEXT,[Colour] TEXT).
        cmdCreate.CommandText = "CREATE TABLE [" + tableName + "] (NodeID IDENTITY, ParentNodeID NUMBER, " + columns.Trim(new char[] {',' }) + ")";
        cmdCreate.CommandType = CommandType.Text;
        cmdCreate.ExecuteNonQuery();
      }

      /// <summary>
      /// Creates table with DataTable being used to describe the table format.
      /// </summary>
      public void CreateTable(String tableName, DataTable dataTable)
      {
          // Without overwrite, CREATE TABLE fails when the table already exists.
          CreateTable(tableName, dataTable, false);
      }

      public void CreateTable(String tableName, DataTable dataTable, bool overwrite)
      {

          OleDbCommand cmdCreate = new OleDbCommand();

          string columns = "";

          string columnName;
          string columnType;
          foreach (DataColumn aColumn in dataTable.Columns)
          {
              columnName = aColumn.ColumnName;
              columnType = "TEXT";
              // Only Int32 columns become NUMBER; every other type, Boolean included, is stored as
              // TEXT.
              if (aColumn.DataType.Name == "Int32")
              {
                  columnType = "NUMBER";
              }

              // NodeID and ParentNodeID are skipped because the statement declares them itself as
              // IDENTITY and NUMBER.
              if (columnName != "NodeID" && columnName != "ParentNodeID")
              {
                  columns += "[" + columnName.Trim() + "] " + columnType + ",";
              }
          }

          // DropTable only drops an existing table, so overwrite also works for a new name.
          if (overwrite)
          {
            DropTable(tableName);
          }

          // Unlike the list overload, this one expects the connection already open.
          cmdCreate.Connection = dbConnection;
          cmdCreate.CommandText = "CREATE TABLE [" + tableName + "] (NodeID IDENTITY, ParentNodeID NUMBER, " + columns.Trim(new char[] { ',' }) + ")";
          cmdCreate.CommandType = CommandType.Text;
          cmdCreate.ExecuteNonQuery();
          // The given table becomes the current DataTable and its columns define
          // ColumnIndexToDataType, which later inserts of its rows use through ConvertType.
          this.dataTable = dataTable;
          populateColumnIndexToDataType();
      }

      /// <summary>
      /// Creates the key/value table for properties; PropertyValue is MEMO, so values longer than a
      /// TEXT field fit.
      /// </summary>
      public void CreatePropertyTable(String tableName, DataTable dataTable, bool overwrite)
      {
          OleDbCommand cmdCreate = new OleDbCommand();
          if (overwrite)
          {
              DropTable(tableName);
          }

          cmdCreate.Connection = dbConnection;
          cmdCreate.CommandText = "CREATE TABLE [" + tableName + "] (PropertyName TEXT, PropertyValue MEMO) ";
          cmdCreate.CommandType = CommandType.Text;
          cmdCreate.ExecuteNonQuery();
      }

      public void DropTable(String tablename)
      {
          // Dropping a table that is not there does nothing rather than failing.
          if (TableExists(tablename))
          {
              OleDbCommand cmdDrop = new OleDbCommand
              {
                  Connection = dbConnection,
                  CommandText = "DROP TABLE [" + tablename + "]",
                  CommandType = CommandType.Text
              };
              cmdDrop.ExecuteNonQuery();
          }
      }

      public void RenameTable(String oldTablename, String newTablename)
      {
          // The rename goes through ADOX on a separate ADODB connection opened with the same
          // connection string.
          ADODB.Connection aConn = new ADODB.ConnectionClass();
          aConn.Open(connectionString, "", "", 0);

          ADOX.Catalog aCat = new ADOX.CatalogClass();
          aCat.ActiveConnection = aConn;

          ADOX.Table aTbl = new ADOX.TableClass();
          aTbl = aCat.Tables[oldTablename];
          // Setting the ADOX table's Name performs the rename in the database.
          aTbl.Name = newTablename;
          aConn.Close();
          
          // Ends with dbConnection open whether or not it was open before; Close on a closed
          // connection does nothing.
          CloseConnection();
          dbConnection.Open();
      }

      public void RenameColumn(String oldColumnName, String newColumnName)
      {
          ADODB.Connection aConn = new ADODB.ConnectionClass();
          aConn.Open(connectionString, "", "", 0);

          ADOX.Catalog aCat = new ADOX.CatalogClass();
          aCat.ActiveConnection = aConn;

          ADOX.Table aTbl = new ADOX.TableClass();
          // Acts on the current table only; oldColumnName must exist there.
          aTbl = aCat.Tables[currentTablename];
          ADOX.Column aColumn = aTbl.Columns[oldColumnName];
          aColumn.Name = newColumnName;
          aConn.Close();
      }

      public void AddColumn(string columnName, string columnDataType)
      {
          OleDbCommand cmdEdit = new OleDbCommand();
          string columnType = "TEXT";

          // Only "Int32" becomes NUMBER; any other type name gives TEXT.
          if (columnDataType == "Int32")
          {
              columnType = "NUMBER";
          }

          // The new column is appended, so its index is the map's current count, e.g. a table with
          // 4 columns gets key 4; the map must already be built.
          ColumnIndexToDataType.Add(ColumnIndexToDataType.Count, columnDataType);
          cmdEdit.Connection = dbConnection;
          // Expects the connection open; the column is added to currentTablename.
          cmdEdit.CommandText = "ALTER TABLE [" + currentTablename + "]  ADD COLUMN [" + columnName + "] " + columnType ;
          cmdEdit.CommandType = CommandType.Text;
          cmdEdit.ExecuteNonQuery();

      }

      public void DeleteColumn(string columnName)
      {
          OleDbCommand cmdEdit = new OleDbCommand
          {
              Connection = dbConnection,
              CommandText = "ALTER TABLE [" + currentTablename + "]  DROP COLUMN [" + columnName + "]",
              CommandType = CommandType.Text
          };
          cmdEdit.ExecuteNonQuery();
      }

      public void ClearAllProperties()
      {
          // The next GetProperty rereads the property table from the database.
          propertiesDataTable = null;
      }

      public string GetProperty(string propertyName)
      {
          string propertyValue = null;
          // Properties of table T live in table @@PROP@@T, e.g. @@PROP@@Animals for Animals.
          string propertiesTableName = "@@PROP@@" + currentTablename;

          if (TableExists(propertiesTableName))
          {
              // The cache is loaded once and reused until ClearAllProperties; changing
              // CurrentTablename alone does not clear it.
              if (propertiesDataTable == null)
              {
                  propertiesDataTable = GetTableAsDataTable(propertiesTableName);
              }


              foreach (DataRow aRow in propertiesDataTable.Rows)
              {
                  // If several rows share the name the last one wins; a missing property or
                  // property table gives null.
                  if ((string)aRow["PropertyName"] == propertyName)
                  {
                      propertyValue = (string)aRow["PropertyValue"];
                  }
              }
          }

          return propertyValue;
      }

      public void SetProperty(string propertyName, string propertyValue)
      {
          SetProperty(propertyName, currentTablename, propertyValue);
      }

      public void SetProperty(string propertyName, string tableName, string propertyValue)
      {
          // After the switch the names match, so the nested call runs the body below exactly once.
          if (tableName != currentTablename)
          {
              // The lookup and its cache are the current table's, so tableName is current for the
              // call, and the current table's cache is read again afterwards.
              string tablename = currentTablename;
              currentTablename = tableName;
              ClearAllProperties();
              try
              {
                  SetProperty(propertyName, tableName, propertyValue);
              }
              finally
              {
                  // finally restores the previous current table even when the insert or update
                  // throws.
                  currentTablename = tablename;
                  ClearAllProperties();
              }
              return;
          }

          string propertiesTableName = "@@PROP@@" + tableName;

          // GetProperty also loads propertiesDataTable when the table exists, which the cache
          // edits below need; null means the property is absent, so it is inserted.
          if (GetProperty(propertyName) == null)
          {
              // First property for this table: build a matching in-memory cache, then create the
              // table.
              if (!TableExists(propertiesTableName))
              {
                  propertiesDataTable = new DataTable(propertiesTableName);
                  propertiesDataTable.Columns.Add("PropertyName", typeof(string));
                  propertiesDataTable.Columns.Add("PropertyValue", typeof(string));

                  // The table was just found missing, so overwrite's DropTable does nothing.
                  CreatePropertyTable(propertiesTableName, propertiesDataTable, true);
              }

              // OleDb binds ? placeholders by position, so parameters follow the column list; the
              // names "1" and "2" play no part in binding.
              OleDbCommand cmdEdit = new OleDbCommand
              {
                  Connection = dbConnection,
                  CommandText = "INSERT INTO [" + propertiesTableName + "] (PropertyName, PropertyValue) VALUES(?, ?)",
                  CommandType = CommandType.Text,
                  Parameters = { new OleDbParameter("1", propertyName), new OleDbParameter("2", propertyValue) }
              };

              int rowsChanged = cmdEdit.ExecuteNonQuery();

              if (rowsChanged == 0)
              {
                  throw new Exception("Error: Unable to add property '" + propertyName + "'.");
              }

              // The new row also goes into the cache, so the next GetProperty sees it without
              // rereading.
              DataRow aRow = propertiesDataTable.NewRow();

              aRow["PropertyName"] = propertyName;
              aRow["PropertyValue"] = propertyValue;
              propertiesDataTable.Rows.Add(aRow);
          }
          else
          {
              // Parameters are in placeholder order: the value for SET first, then the name for
              // WHERE.
              OleDbCommand cmdEdit = new OleDbCommand
              {
                  Connection = dbConnection,
                  CommandText = "UPDATE [" + propertiesTableName + "] SET PropertyValue = ? WHERE PropertyName = ?",
                  CommandType = CommandType.Text,
                  Parameters = { new OleDbParameter("1", propertyValue), new OleDbParameter("2", propertyName) }
              };

              // Every row with this name is updated, as the loop below does for the cache.
              int rowsChanged = cmdEdit.ExecuteNonQuery();

              if (rowsChanged == 0)
              {
                  throw new Exception("Error: Unable to update property '" + propertyName + "'.");
              }

              foreach (DataRow aRow in propertiesDataTable.Rows)
              {
                  if ((string)aRow["PropertyName"] == propertyName)
                  {
                      aRow["PropertyValue"] = propertyValue;
                  }
              }
          }
      }

      /// <summary>
      /// Seeds the current table with its root node: NodeID 1, ParentNodeID 0 and "New top node" in
      /// the given column; the connection must be open.
      /// </summary>
      public void PopulateFirstRow(string nodeColumnName)
      {
         OleDbCommand dbCommandInsert = new OleDbCommand();
         string tmpTextNodeName = nodeColumnName.Trim();
               
         string columns = "NodeID, ParentNodeID, [" + tmpTextNodeName + "]";

         // Parameters follow the column order NodeID, ParentNodeID, node column, all passed as
         // strings.
         dbCommandInsert.Parameters.Add(new OleDbParameter("NodeID", "1"));
         dbCommandInsert.Parameters.Add(new OleDbParameter("ParentNodeID", "0"));
         dbCommandInsert.Parameters.Add(new OleDbParameter(tmpTextNodeName, "New top node"));
         string values = "?, ?, ?";
       
         dbCommandInsert.Connection = dbConnection;
         dbCommandInsert.CommandText = "INSERT INTO [" + currentTablename + "] (" + columns.Trim(new char[] { ',' }) + ") VALUES(" + values.Trim(new char[] { ',' }) + ")";
         dbCommandInsert.CommandType = CommandType.Text;

         int rowsChanged = dbCommandInsert.ExecuteNonQuery();

         if (rowsChanged == 0)
         {
            throw new Exception("Error: Row 'Top level node' was not inserted.");
         }
      }

      /// <summary>
      /// Manual open of the database.
      /// </summary>
      public void OpenConnection()
      {
         // Throws if already open; most methods here need the connection open before they run.
         dbConnection.Open();
      }

      /// <summary>
      /// Manual close of the database.
      /// </summary>
      public void CloseConnection()
      {
          // Null only before ConnectionString or Filename is set.
          if (dbConnection != null)
          {
              dbConnection.Close();
          }
      }

      /// <summary>
      /// Populates the current table with the rows contained in the current DataTable.
      /// </summary>
      public int PopulateFromDataTable()
      {
          // Writes the in-memory DataTable into the current table as new rows.
          return PopulateFromDataTable(currentTablename, dataTable);
      }

      /// <summary>
      /// Returns the number of rows inserted; a failed insert throws partway, leaving the earlier
      /// rows in the table.
      /// </summary>
      public int PopulateFromDataTable(string tablename, DataTable dataTable)
      {
          int rowAdded = 0;

          foreach (DataRow row in dataTable.Rows)
          {
              // InsertRow returns the row's node id, not a count, and throws when the row is not
              // inserted, so each row it comes back from is added.
              InsertRow(tablename, row);
              rowAdded++;
          }

          return rowAdded;
      }

      /// <summary>
      /// Inserts a row in to the current table with values based on the supplied DataRow
      /// </summary>
      public int InsertRow(DataRow newRow)
      {
          return InsertRow(currentTablename, newRow);
      }

      /// <summary>
      /// Inserts a row in to the specified table with values based on the supplied DataRow
      /// </summary>
      public int InsertRow(string tablename, DataRow newRow)
      {
          // Stays 0 when NodeID is left to the database; GetLastIdentity can fetch the generated
          // value afterwards on the same connection.
          int newNodeId = 0;

          OleDbCommand dbCommandInsert = new OleDbCommand();
          int firstColumnIndex = 0;

          // isAutoIncrement comes from the last GetTableAsDataTable call, not from tablename, so
          // the table loaded last decides.
          if (isAutoIncrement)
          {
              firstColumnIndex = 1;  //If using Autoincrement, NodeID (first column) is skipped
          }
          else
          {
              // Without auto-increment, column 0 must hold the NodeID, and it is written like any
              // other column.
              newNodeId = Convert.ToInt32(newRow[0]);  
          }

          string columns = "";
          string values = "";

          // e.g. row (5, 1, "Cat", "true") with columns NodeID, ParentNodeID, Name, Flag typed
          // Int32, Int32, String, Boolean and no auto-increment gives four bracketed names,
          // "?,?,?,?" and values 5, 1, "Cat", 1; 5 is returned.
          for (int i = firstColumnIndex; i <= newRow.Table.Columns.Count - 1; ++i)
          {
              string columnName = newRow.Table.Columns[i].ColumnName;
              // ConvertType looks up position i in ColumnIndexToDataType, so the row's columns
              // must line up with that map.
              object value = ConvertType(newRow[i], i);

              // Null and DBNull values are left out of the statement, so those columns get the
              // database default.
              if (value != null && value != DBNull.Value)
              {
                  columns = columns + "[" + columnName + "],";
                  values += "?,";
                  dbCommandInsert.Parameters.Add(new OleDbParameter(columnName, value));
              }
          }

          dbCommandInsert.Connection = dbConnection;
              // Trailing commas are trimmed from both lists before the statement is built.
              dbCommandInsert.CommandText = "INSERT INTO [" + tablename + "] (" + columns.Trim(new char[] { ',' }) + ") VALUES(" + values.Trim(new char[] { ',' }) + ")";
          
          dbCommandInsert.CommandType = CommandType.Text;

          int rowsChanged = dbCommandInsert.ExecuteNonQuery();

          if (rowsChanged == 0)
          {
              // The message reads column 2, the first value column after NodeID and ParentNodeID.
              throw new Exception("Error: Row '" + newRow[2] + "' was not inserted.");
          }

          return newNodeId;
      }

      /// <summary>
      /// Returns the last autonumber generated on this connection, so it must run on the same open
      /// connection right after an insert into an IDENTITY column; 0 when no row is read.
      /// </summary>
      public int GetLastIdentity()
      {
          int newId = 0;

          OleDbCommand dbCommandIdentity = new OleDbCommand("SELECT @@IDENTITY AS NewNodeID", dbConnection);
          dbCommandIdentity.CommandType = CommandType.Text;

          OleDbDataReader dbReaderIdentity = dbCommandIdentity.ExecuteReader();

          if (dbReaderIdentity.Read())
          {
              newId = (int)dbReaderIdentity["NewNodeID"];
          }
          dbReaderIdentity.Close();

          return newId;
      }

      /// <summary>
      /// Deletes a row from the database associated with the specified node.
      /// </summary>
      /// <param name="nodeId"></param>
      public int DeleteRow(int nodeId)
      {
          // Returns rows deleted, 0 when no row has that NodeID; rows whose ParentNodeID is this
          // node are not touched.
          OleDbCommand dbCommandDelete = new OleDbCommand("DELETE FROM [" + currentTablename + "] WHERE NodeID = ?", dbConnection)
          {
              CommandType = CommandType.Text,
              Parameters = {new OleDbParameter("NodeID", nodeId)}
          };

          int rowsChanged = dbCommandDelete.ExecuteNonQuery();

          return rowsChanged;
      }

      public int UpdateValue(string columnName, object newValue, int nodeId)
      {
          // Sets one column of the node's row in the current table and returns rows changed, 0 for
          // an unknown node; newValue does not pass through ConvertType.
          OleDbCommand dbCommandUpdate = new OleDbCommand("UPDATE [" + currentTablename + "] SET [" + columnName + "] = ? WHERE NodeID = ?", dbConnection);
          dbCommandUpdate.CommandType = CommandType.Text;
          dbCommandUpdate.Parameters.Add(new OleDbParameter("NewValue", newValue));
          dbCommandUpdate.Parameters.Add(new OleDbParameter("NodeID", nodeId));
          int rowsChanged = dbCommandUpdate.ExecuteNonQuery();

          return rowsChanged;
      }

      public int UpdateRow(DataRow row, int nodeId)
      {
          OleDbCommand dbCommandUpdate = new OleDbCommand();
          string setClause = "";

          // Starts at 1, so NodeID is never written; columns whose converted value is null or
          // DBNull keep their stored value.
          for (int i = 1; i <= row.Table.Columns.Count - 1; ++i)
          {
              string columnName = row.Table.Columns[i].ColumnName;
              object value = ConvertType(row[i], i);

              if (value != null && value != DBNull.Value)
              {
                  // Builds e.g. "[ParentNodeID] = ?,[Name] = ?,"; the NodeID parameter is added
                  // last to match the WHERE placeholder.
                  setClause = setClause + "[" + columnName + "] = ?,";
                  dbCommandUpdate.Parameters.Add(new OleDbParameter(columnName, value));
              }
          }

          dbCommandUpdate.Connection = dbConnection;
              dbCommandUpdate.CommandText = "UPDATE [" + currentTablename + "] SET " + setClause.Trim(new char[] { ',' }) +  " WHERE NodeID = ?";
          dbCommandUpdate.CommandType = CommandType.Text;
          dbCommandUpdate.Parameters.Add(new OleDbParameter("NodeID", nodeId));
          int rowsChanged = dbCommandUpdate.ExecuteNonQuery();

          return rowsChanged;
      }

        public void InsertDataTableRow(System.Data.DataRow row)
        {
            // The row must come from DataTable.NewRow, since Rows.Add rejects a row of another
            // table; the database is not changed.
            DataTable.Rows.Add(row);
        }

      public void UpdateDataTableRow(System.Data.DataRow row, int nodeId)
      {
          int colCount = row.Table.Columns.Count;

          foreach (System.Data.DataRow aRow in DataTable.Rows)
          {
              // Matches on row's first column cast to int and copies each of row's columns by
              // position into every match.
              if ((int)aRow[0] == (int)row[0])
              {
                  for(int i=0;i<colCount;++i)
                  {
                      aRow[i] = row[i];
                  }
              }
          }
      }

      public void DeleteDataTableRow(int nodeId)
      {
          // Select gives the rows not deleted yet, as an array, so a delete that removes an added
          // row from the collection does not end the loop.
          foreach (System.Data.DataRow aRow in DataTable.Select())
          {
              // Column 0 must hold an Int32 NodeID for the cast.
              if ((int)aRow[0] == nodeId )
              {
                  aRow.Delete();
              }
          }
      }

      public object ConvertType(object value, int columnIndex)
      {
          object newValue = value;
          // Throws KeyNotFoundException when columnIndex is not in the map.
          string originalDataType = ColumnIndexToDataType[columnIndex];

          switch (originalDataType)
          {
              // String, Int32 and any type not listed pass through unchanged.
              case "String":
                  break;
              case "Int32":
                  newValue = value;
                  break;
              case "Boolean":
                  // Boolean becomes 1 or 0 by its text: "True" or "t" gives 1, "False" gives 0,
                  // and DBNull, whose text is empty, gives 0, so Boolean columns are never left
                  // out of inserts or updates.
                  if (value.ToString().ToLower().StartsWith("t"))
                  {
                      newValue = 1;
                  }
                  else
                  {
                      newValue = 0;
                  }
                  break;
          }
          return newValue;
      }

        /// <summary>
        /// Builds a two-level tree: root NodeID 1 labelled "Any " plus the name, each value a child
        /// of it. E.g. "Colour" with ["Red", " Blue "] gives (1, 0, "Any Colour"), (2, 1, "Red"),
        /// (3, 1, "Blue").
        /// </summary>
        private DataTable createAristotelianPropertyDataTable(string propertyName, List<string> propertyValues)
        {
            DataTable aristotelianDataTable = new DataTable();
            // Columns added without a type hold strings, so CreateTable makes PropertyValues TEXT.
            aristotelianDataTable.Columns.Add("NodeID");
            aristotelianDataTable.Columns.Add("ParentNodeID");
            aristotelianDataTable.Columns.Add("PropertyValues");

            DataRow topRow = aristotelianDataTable.NewRow();
            topRow["NodeID"]=1;
            topRow["ParentNodeID"]=0;
            topRow["PropertyValues"] = "Any " + propertyName;
            aristotelianDataTable.Rows.Add(topRow);
            int nodeId = 2;

            foreach(string propertyValue in propertyValues)
            {
                DataRow aRow = aristotelianDataTable.NewRow();
                aRow["NodeID"]=nodeId;
                aRow["ParentNodeID"]=1;
                aRow["PropertyValues"]=propertyValue.Trim();
                aristotelianDataTable.Rows.Add(aRow);
                nodeId++;
            }
            return aristotelianDataTable;
        }

        public void CreateAristotelianPropertyTable(string propertyName, List<string> propertyValues)
        {
            // The table is named after the property; CreateTable runs without overwrite, so an
            // existing table of that name makes it fail.
            DataTable propertyDataTable = createAristotelianPropertyDataTable(propertyName, propertyValues);
            CreateTable(propertyName, propertyDataTable);
            // CreateTable has just made this DataTable the map's source, so ConvertType sees three
            // String columns; whether NodeIDs 1, 2, … are written or generated follows
            // isAutoIncrement from the last load.
            PopulateFromDataTable(propertyName, propertyDataTable);
        }
    }
}

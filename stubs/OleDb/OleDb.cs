// Stand-in for System.Data.OleDb with the Microsoft Jet (Access .mdb) and SQL Server (sqloledb)
// providers, which cannot be had here (Mono's System.Data.OleDb is not implemented). Every
// statement goes to an SQLite database file through Mono.Data.Sqlite; only the members that
// Fenleza.Data calls are here. Jet's ways that the code relies on are kept: a missing database
// file fails to open, integers come back as Int32, TRUE and FALSE are -1 and 0, double-quoted
// text is a string literal, "?" parameters bind by position.
// Microsoft.Jet.OLEDB.4.0: Data Source is the database file (backslashes read as '/').
// sqloledb: the database named by Initial Catalog is a file in the folder named by Data Source.
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string Provider
        {
            get { return Get("Provider"); }
            set { this["Provider"] = value; }
        }

        internal string Get(string AKey)
        {
            object val;
            return TryGetValue(AKey, out val) ? val.ToString() : "";
        }
    }

    public class OleDbConnection
    {
        internal SqliteConnection Sqlite;
        private string FilePath;

        public string ConnectionString { get; private set; }
        public string Provider { get; private set; }
        public string DataSource { get; private set; }
        public string Database { get; private set; }

        public OleDbConnection(string AConnectionString)
        {
            OleDbConnectionStringBuilder b = new OleDbConnectionStringBuilder();
            b.ConnectionString = AConnectionString;
            ConnectionString = AConnectionString;
            Provider = b.Provider;
            DataSource = b.DataSource;
            Database = b.Get("Initial Catalog");
            string source = DataSource.Replace('\\', '/');
            FilePath = Provider.ToLower() == "sqloledb" ? IO.Path.Combine(source, Database) : source;
            Sqlite = new SqliteConnection("Data Source=" + FilePath + ";FailIfMissing=True");
        }

        public void Open()
        {
            if (FilePath.Length == 0 || !IO.File.Exists(FilePath))
                throw new InvalidOperationException("Could not find file '" + FilePath + "'.");
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public DataTable GetSchema(string ACollection)
        {
            return GetSchema(ACollection, new string[0]);
        }

        /// <summary>
        /// "Tables" only: TABLE_NAME of every table, or of the one that restriction 2 names.
        /// </summary>
        public DataTable GetSchema(string ACollection, string[] ARestrictions)
        {
            OleDbDataAdapter adp = new OleDbDataAdapter("SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!'", this);
            if (ARestrictions.Length > 2 && ARestrictions[2] != null)
            {
                adp.SelectCommand.CommandText += " AND name=?";
                adp.SelectCommand.Parameters.AddWithValue("name", ARestrictions[2]);
            }
            DataTable Res = new DataTable(ACollection);
            adp.Fill(Res);
            return Res;
        }
    }

    public class OleDbParameter
    {
        public string ParameterName;
        public object Value;
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string AName, object AValue)
        {
            OleDbParameter p = new OleDbParameter();
            p.ParameterName = AName;
            p.Value = AValue;
            Add(p);
            return p;
        }
    }

    public class OleDbCommand
    {
        public string CommandText;
        public OleDbConnection Connection;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string ACommandText, OleDbConnection AConnection)
        {
            CommandText = ACommandText;
            Connection = AConnection;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = ToSqlite())
                return cmd.ExecuteNonQuery();
        }

        internal SqliteCommand ToSqlite()
        {
            SqliteCommand cmd = new SqliteCommand(Translate(CommandText), Connection.Sqlite);
            foreach (OleDbParameter p in Parameters)
                cmd.Parameters.Add(new SqliteParameter(DbType.Object, p.Value));
            return cmd;
        }

        /// <summary>
        /// Jet SQL to SQLite: "text" becomes 'text', TRUE and FALSE become -1 and 0; quoted
        /// text and [names] stay as they are.
        /// </summary>
        internal static string Translate(string ASQL)
        {
            StringBuilder Res = new StringBuilder();
            int i = 0;
            while (i < ASQL.Length)
            {
                char c = ASQL[i];
                if (c == '\'' || c == '[')
                {
                    int end = ASQL.IndexOf(c == '[' ? ']' : '\'', i + 1);
                    while (c == '\'' && end >= 0 && end + 1 < ASQL.Length && ASQL[end + 1] == '\'')
                        end = ASQL.IndexOf('\'', end + 2);
                    if (end < 0) end = ASQL.Length - 1;
                    Res.Append(ASQL, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '"')
                {
                    int end = ASQL.IndexOf('"', i + 1);
                    if (end < 0) end = ASQL.Length;
                    Res.Append('\'').Append(ASQL.Substring(i + 1, end - i - 1).Replace("'", "''")).Append('\'');
                    i = end + 1;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < ASQL.Length && (char.IsLetterOrDigit(ASQL[i]) || ASQL[i] == '_'))
                        i++;
                    string word = ASQL.Substring(start, i - start);
                    Res.Append(word.ToUpper() == "TRUE" ? "-1" : word.ToUpper() == "FALSE" ? "0" : word);
                }
                else
                {
                    Res.Append(c);
                    i++;
                }
            }
            return Res.ToString();
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public OleDbDataAdapter(string ASelectCommandText, OleDbConnection AConnection)
        {
            SelectCommand = new OleDbCommand(ASelectCommandText, AConnection);
        }

        /// <summary>
        /// Opens a closed connection for the query and closes it again, as OLE DB does.
        /// </summary>
        public int Fill(DataTable ATable)
        {
            SqliteConnection cn = SelectCommand.Connection.Sqlite;
            bool wasClosed = cn.State != ConnectionState.Open;
            if (wasClosed) SelectCommand.Connection.Open();
            try
            {
                using (SqliteCommand cmd = SelectCommand.ToSqlite())
                using (SqliteDataReader rd = cmd.ExecuteReader())
                {
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        Type t = rd.GetFieldType(i);
                        ATable.Columns.Add(rd.GetName(i), t == typeof(long) ? typeof(int) : t);
                    }
                    object[] values = new object[rd.FieldCount];
                    while (rd.Read())
                    {
                        rd.GetValues(values);
                        ATable.Rows.Add(values);
                    }
                }
            }
            finally
            {
                if (wasClosed) cn.Close();
            }
            return ATable.Rows.Count;
        }
    }
}

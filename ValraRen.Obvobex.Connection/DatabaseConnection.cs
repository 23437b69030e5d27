using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Data;
using Microsoft.Win32;

namespace ValraRen.Obvobex.Connection
{
    /// <summary>
    /// <para>This class is a wrapper around the connection string.</para>
    /// <para>Use the XML serialization functionalities to save or restore the connection string.</para>
    /// </summary>
    public class DatabaseConnection {

        public static readonly bool MOCK_OFFLINE = false; 

        #region Properties
        /// <summary>
        /// <para>User defined name of the connection.</para>
        /// </summary>
        private string _Name;
        /// <summary>
        /// <para>Name of the data source, a computer name followed by the SQL Server instance name. Note that does not include the Port. Ultimately, this property contains the Server Name.</para>
        /// </summary>
        private string _DataSource;
        /// <summary>
        /// <para>The name of the initial database.</para>
        /// </summary>
        private string _InitialCatalog;
        /// <summary>
        /// <para>SSPI for Windows Integrated connection.</para>
        /// </summary>
        private string _IntegratedSecurity;
        /// <summary>
        /// <para>The login Id.</para>
        /// </summary>
        private string _UserId;
        /// <summary>
        /// <para>The Password.</para>
        /// </summary>
        private string _Password;
        /// <summary>
        /// <para>The Application Name as is seeen within the Server App Viewer.</para>
        /// </summary>
        private string _ApplicationName;
        /// <summary>
        /// <para>Indicate if the data is volatile.</para>
        /// </summary>
        private bool _IsVolatile;
        /// <summary>
        /// <para>Get or Set the name of the connection as read in the registry.</para>
        /// </summary>
        private string _RegistryName;
        /// <summary>
        /// <para>Indicates if the connection should be included in the Job Viewer viewer.</para>
        /// </summary>
        private bool _IncludeInJobViewer;
        /// <summary>
        /// <para>For the Job Viewer, indicates the order of display of the connection. Ordering the same number as another connection will only give approximate indications..</para>
        /// </summary>
        private int _OrderInJobViewer;
        /// <summary>
        /// <para>The time in seconds to wait for the connection to open.</para>
        /// </summary>
        private int _ConnectionTimeoutInSecond;
        #endregion

        public string Name {
            get { return _Name; }
            // Setting Name also recomputes the registry key name, so renaming a saved connection
            // makes PushToRegistry write under a new subkey rather than replace the old one.
            set { _Name = value; _RegistryName = GetRegistryName(value); }
        }

        public string DataSource {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        public string InitialCatalog {
            get { return _InitialCatalog; }
            set { _InitialCatalog = value; }
        }

        public string IntegratedSecurity {
            get { return _IntegratedSecurity; }
            set { _IntegratedSecurity = value; }
        }

        public string UserId {
            get { return _UserId; }
            set { _UserId = value; }
        }

        public string Password {
            get { return _Password; }
            set { _Password = value; }
        }

        public string ApplicationName {
            get { return _ApplicationName; }
            set { _ApplicationName = value; }
        }

        public bool IsVolatile {
            get { return _IsVolatile; }
            private set { _IsVolatile = value; }
        }

        public bool IncludeInJobViewer {
            get { return _IncludeInJobViewer; }
            set { _IncludeInJobViewer = value; }
        }

        public int OrderInJobViewer {
            get { return _OrderInJobViewer; }
            set { _OrderInJobViewer = value; }
        }

        public int ConnectionTimeoutInSecond {
            get { return _ConnectionTimeoutInSecond; }
            set { _ConnectionTimeoutInSecond = value; }
        }

        /// <summary>
        /// <para>Constructor for a new connection. Fills in placeholder values to be replaced by the user.</para>
        /// </summary>
        public DatabaseConnection() {
            this.IsVolatile = false;
            this.Name = "<Enter name of the connection>";
            this.DataSource = @"<Enter the name of the SQL server\instance>";
            this.InitialCatalog = "<Enter the name of the database>";
            this.IntegratedSecurity = "SSPI";
            this.UserId = "";
            this.Password = "";
            this.ApplicationName = "Obvobex";
            this.IncludeInJobViewer = false;
            this.OrderInJobViewer = -1;
            this.ConnectionTimeoutInSecond = 0;
        }

        /// <summary>
        /// Reads one connection subkey as written by PushToRegistry. String values that are absent
        /// become null, and a value of another registry kind makes the cast throw.
        /// </summary>
        public DatabaseConnection(RegistryKey Key) {
            this.IsVolatile = false;
            this.Name = (string)Key.GetValue("Name");
            this.DataSource = (string)Key.GetValue("DataSource");
            this.InitialCatalog = (string)Key.GetValue("InitialCatalog");
            this.IntegratedSecurity = (string)Key.GetValue("IntegratedSecurity");
            this.UserId = (string)Key.GetValue("UserId");
            this.Password = (string)Key.GetValue("Password");
            this.ApplicationName = (string)Key.GetValue("ApplicationName");
            // A missing value means not included; an existing value is converted, so "True" or
            // "False" strings written by PushToRegistry read back as booleans.
            this.IncludeInJobViewer = Key.GetValue("IncludeInJobViewer") != null && System.Convert.ToBoolean(Key.GetValue("IncludeInJobViewer"));
            // A missing order defaults to -1, the same default a new connection gets.
            this.OrderInJobViewer = Key.GetValue("OrderInJobViewer") == null ? -1 : System.Convert.ToInt32(Key.GetValue("OrderInJobViewer"));
            // A missing timeout reads as 0, and negative stored values are raised to 0.
            this.ConnectionTimeoutInSecond = Math.Max(0, Key.GetValue("ConnectionTimeoutInSecond") == null ? 0 : System.Convert.ToInt32(Key.GetValue("ConnectionTimeoutInSecond")));
        }

        public DatabaseConnection(string ConnectionString) {
            // A connection built from a raw connection string is volatile: PushToRegistry,
            // SetAsLastUsedInRegistry and Delete do nothing for it.
            this.IsVolatile = true;
            this.Name = "<Current Plan Connection>";
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);

            this.DataSource = builder.ContainsKey("Data Source") ? builder["Data Source"].ToString() : string.Empty;
            this.InitialCatalog = builder.ContainsKey("Initial Catalog") ? builder["Initial Catalog"].ToString() : string.Empty;
            // Integrated Security may come back as a bool; true is stored as "SSPI" and false as
            // an empty string, so GetConnectionString then leaves the keyword out entirely.
            this.IntegratedSecurity = builder.ContainsKey("Integrated Security") ? (builder["Integrated Security"] is bool ? (bool)builder["Integrated Security"] ? "SSPI" : string.Empty : builder["Integrated Security"].ToString()) : string.Empty;
            this.UserId = builder.ContainsKey("User Id") ? builder["User Id"].ToString() : string.Empty;
            this.Password = builder.ContainsKey("Password") ? builder["Password"].ToString() : string.Empty;
            this.ApplicationName = builder.ContainsKey("Application Name") ? builder["Application Name"].ToString() : string.Empty;
            this.IncludeInJobViewer = false;
            this.OrderInJobViewer = -1;
            // Negative timeouts are clamped to 0; int.Parse throws if the value is not an integer.
            this.ConnectionTimeoutInSecond = Math.Max(0, builder.ContainsKey("Connection Timeout") ? int.Parse(builder["Connection Timeout"].ToString()) : 0);
        }

        public DatabaseConnection(string ConnectionString, string NewName)
            : this(ConnectionString) {
            // Giving a name makes the connection persistable, unlike the plain connection-string
            // constructor.
            this.IsVolatile = false;
            this.Name = NewName;
        }

        public string GetConnectionString(bool HidePassword, string DatabaseName = null) {
            StringBuilder ConstructString = new StringBuilder();
            // Each keyword is appended only when its value is set.
            if (DataSource != null && DataSource != "")
                ConstructString.AppendFormat("Data Source={0};", DataSource);
            // An explicit DatabaseName overrides InitialCatalog for this string only; the stored
            // InitialCatalog is unchanged.
            if (!(string.IsNullOrEmpty(DatabaseName))) {
                ConstructString.AppendFormat("Initial Catalog={0};", DatabaseName);
            } else if (InitialCatalog != null && InitialCatalog != "") {
                ConstructString.AppendFormat("Initial Catalog={0};", InitialCatalog);
            }
            if (IntegratedSecurity != null && IntegratedSecurity != "")
                ConstructString.AppendFormat("Integrated Security={0};", IntegratedSecurity);
            if (UserId != null && UserId != "")
                ConstructString.AppendFormat("User Id={0};", UserId);
            if (Password != null && Password != "")
                ConstructString.AppendFormat("Password={0};", HidePassword ? "<hidden>" : Password);
            if (ApplicationName != null && ApplicationName != "")
                ConstructString.AppendFormat("Application Name={0};", ApplicationName);
            // A timeout of 0 (not set) is left out, so SqlClient uses its own default.
            if (ConnectionTimeoutInSecond > 0)
                ConstructString.AppendFormat("Connection Timeout={0};", ConnectionTimeoutInSecond);
            return ConstructString.ToString();
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and must dispose it. Open
        /// failures propagate as exceptions, after the connection is disposed.
        /// </summary>
        public IDbConnection GetConnection() {
            IDbConnection Connection = new SqlConnection(this.GetConnectionString(false));
            try { Connection.Open(); } catch { Connection.Dispose(); throw; }
            return Connection;
        }

        public IDbConnection GetConnection(string DatabaseName) {
            if (string.IsNullOrEmpty(DatabaseName)) {
                return GetConnection();
            } else {
                IDbConnection Connection = new SqlConnection(this.GetConnectionString(false, DatabaseName));
                try { Connection.Open(); } catch { Connection.Dispose(); throw; }
                return Connection;
            }
        }

        public static string GetRegistryName(string ConnectionName) {
            // Every character outside letters, digits and underscore becomes an underscore, so
            // "Prod DB-1" maps to "Prod_DB_1". Two names that differ only in such characters share
            // one registry subkey and overwrite each other.
            return Regex.Replace(ConnectionName, "[^a-zA-Z0-9_]", "_");
        }

        /// <summary>
        /// <para>Get the key of the Registry folder storing all of the connections, ending at DatabaseConnections. Note that the folder are created if they are not existing.</para>
        /// </summary>
        /// <returns></returns>
        private static RegistryKey GetRegistryDatabaseConnectionKey() {
            // Each level is created if absent and then reopened writable, because the key returned
            // by CreateSubKey is discarded.
            RegistryKey TempSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
            TempSoftware.CreateSubKey("ValraRen");
            RegistryKey TempValraRen = TempSoftware.OpenSubKey("ValraRen", true);
            TempValraRen.CreateSubKey("Obvobex");
            RegistryKey TempObvobex = TempValraRen.OpenSubKey("Obvobex", true);
            TempObvobex.CreateSubKey("DatabaseConnections");
            return TempObvobex.OpenSubKey("DatabaseConnections", true);
        }
        
        /// <summary>
        /// <para>Push this DatabaseConnection to the Registry.</para>
        /// </summary>
        public void PushToRegistry() {
            // Volatile connections are never saved.
            if (IsVolatile) return;
            RegistryKey key = GetRegistryDatabaseConnectionKey();
            // Values are written under the current registry name, which is derived from Name.
            key.CreateSubKey(this._RegistryName);
            RegistryKey finalKey = key.OpenSubKey(this._RegistryName, true);
            finalKey.SetValue("Name", this._Name, RegistryValueKind.String);
            finalKey.SetValue("DataSource", this._DataSource, RegistryValueKind.String);
            finalKey.SetValue("InitialCatalog", this._InitialCatalog, RegistryValueKind.String);
            finalKey.SetValue("ApplicationName", this._ApplicationName, RegistryValueKind.String);
            finalKey.SetValue("IntegratedSecurity", this._IntegratedSecurity, RegistryValueKind.String);
            finalKey.SetValue("UserId", this._UserId, RegistryValueKind.String);
            finalKey.SetValue("Password", this._Password, RegistryValueKind.String);
            finalKey.SetValue("IncludeInJobViewer", this._IncludeInJobViewer.ToString(), RegistryValueKind.String);
            // Order and timeout are stored as DWORDs, which the registry constructor reads back
            // with Convert.ToInt32.
            finalKey.SetValue("OrderInJobViewer", this._OrderInJobViewer, RegistryValueKind.DWord);
            finalKey.SetValue("ConnectionTimeoutInSecond", this._ConnectionTimeoutInSecond, RegistryValueKind.DWord);
        }

        /// <summary>
        /// <para>Record this Instance as the last used connection in the Registry.</para>
        /// </summary>
        public void SetAsLastUsedInRegistry() {
            if (IsVolatile) return;
            RegistryKey ConnectionRegistryKeys = GetRegistryDatabaseConnectionKey();
            // LastUsed is stored as a value on the DatabaseConnections key itself, next to the
            // connection subkeys.
            ConnectionRegistryKeys.SetValue("LastUsed", this._RegistryName, RegistryValueKind.String);
        }

        /// <summary>
        /// <para>Get a list of all database connections registered in the Registry.</para>
        /// </summary>
        /// <returns></returns>
        public static IList<DatabaseConnection> GetAllFromRegistry() {
            DatabaseConnection LastUsedConnection;
            return GetAllFromRegistry(out LastUsedConnection);
        }

        /// <summary>
        /// Get all database connection registered in the Registry. As a parameter, will return a reference to DatabaseConnection last used in the Registry.
        /// </summary>
        /// <param name="LastUsedConnection"></param>
        /// <returns></returns>
        public static IList<DatabaseConnection> GetAllFromRegistry(out DatabaseConnection LastUsedConnection) {
            List<DatabaseConnection> Result = new List<DatabaseConnection>();
            RegistryKey ConnectionRegistryKeys = GetRegistryDatabaseConnectionKey();
            string LastUsedRegistryName = null;
            LastUsedConnection = null;
            // A missing or unreadable LastUsed value leaves LastUsedConnection null.
            try {
                LastUsedRegistryName = (string)ConnectionRegistryKeys.GetValue("LastUsed");
            }
            catch (Exception) { }
            foreach (string ConnectionRegistryName in ConnectionRegistryKeys.GetSubKeyNames()) {
                try {
                    DatabaseConnection newConnection;
                    using (RegistryKey ConnectionRegistryKey = ConnectionRegistryKeys.OpenSubKey(ConnectionRegistryName))
                        newConnection = new DatabaseConnection(ConnectionRegistryKey);
                    Result.Add(newConnection);
                    // The match is on the subkey name, not on Name, so a subkey whose name differs
                    // from GetRegistryName(Name) can still be matched. Registry key names are
                    // case-insensitive (Mono lists them in lower case).
                    if (ConnectionRegistryName.Equals(LastUsedRegistryName, StringComparison.OrdinalIgnoreCase)) {
                        LastUsedConnection = newConnection;
                    }
                }
                catch { }
            }
            return Result;
        }

        /// <summary>
        /// <para>Get a list of all database connection registered in the Registry. Order the result by the order defined for the Job Viewer.</para>
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<DatabaseConnection> GetAllFromRegistryOrderedForJobViewer(System.Windows.Forms.SortOrder SortOrder) {
            // The factor negates every key for descending order, so the SortedList, which always
            // iterates keys ascending, yields the largest OrderInJobViewer first. Example: orders
            // 1, 3 and -1 become keys -1, -3 and 1, giving 3, 1, -1.
            int factor = SortOrder == System.Windows.Forms.SortOrder.Ascending ? 1 : -1;
            // Connections sharing an order number are grouped in one list and keep the order
            // GetAllFromRegistry returned them in, so ties are only approximately ordered.
            IDictionary<int, List<DatabaseConnection>> Connections = new SortedList<int, List<DatabaseConnection>>();
            foreach (DatabaseConnection Connection in GetAllFromRegistry()) {
                List<DatabaseConnection> SpecificOrderConnections;
                if (!Connections.TryGetValue(Connection.OrderInJobViewer * factor, out SpecificOrderConnections)) {
                    SpecificOrderConnections = new List<DatabaseConnection>();
                    Connections.Add(Connection.OrderInJobViewer * factor, SpecificOrderConnections);
                }
                SpecificOrderConnections.Add(Connection);
            }
            foreach (int SpecificOrderConnectionsKey in Connections.Keys) {
                foreach (DatabaseConnection Connection in Connections[SpecificOrderConnectionsKey]) {
                    yield return Connection;
                }
            }
        }

        /// <summary>
        /// <para>Delete this connection from the Registry.</para>
        /// </summary>
        public void Delete() {
            if (IsVolatile) return;
            // Deletion goes through the registry name derived from Name; DeleteSubKeyTree throws
            // if that subkey does not exist.
            DeleteFromRegistry(Name);
        }

        public static void DeleteFromRegistry(string ConnectionName) {
            RegistryKey ConnectionRegistryKeys = GetRegistryDatabaseConnectionKey();
            ConnectionRegistryKeys.DeleteSubKeyTree(GetRegistryName(ConnectionName));
        }

        /// <summary>
        /// <para>Get the list of the databases on th server as defined in this DatabaseConnection.</para>
        /// </summary>
        /// <param name="Sorted"></param>
        /// <returns></returns>
        public IList<string> GetDatabaseList(bool Sorted = false) {
            // ORDER BY 1 sorts by the first selected column, the database name.
            if (Sorted)
                return ExecuteReaderAsStringList("SELECT name FROM sys.databases ORDER BY 1");
            else
                return ExecuteReaderAsStringList("SELECT name FROM sys.databases");
        }

        /// <summary>
        /// Creates the element, appends it to ParentNode and returns it. A null field leaves its
        /// attribute with an empty value.
        /// </summary>
        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode) {
            XmlNode Node = Doc.CreateNode(XmlNodeType.Element, "DatabaseConnection", null);
            ParentNode.AppendChild(Node);
            Node.Attributes.Append(Doc.CreateAttribute("Name")).Value = this._Name;
            Node.Attributes.Append(Doc.CreateAttribute("DataSource")).Value = this._DataSource;
            Node.Attributes.Append(Doc.CreateAttribute("InitialCatalog")).Value = this._InitialCatalog;
            Node.Attributes.Append(Doc.CreateAttribute("ApplicationName")).Value = this._ApplicationName;
            Node.Attributes.Append(Doc.CreateAttribute("IntegratedSecurity")).Value = this._IntegratedSecurity;
            Node.Attributes.Append(Doc.CreateAttribute("UserId")).Value = this._UserId;
            Node.Attributes.Append(Doc.CreateAttribute("Password")).Value = this._Password;
            Node.Attributes.Append(Doc.CreateAttribute("IncludeInJobViewer")).Value = this._IncludeInJobViewer.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("OrderInJobViewer")).Value = this._OrderInJobViewer.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("ConnectionTimeoutInSecond")).Value = this._ConnectionTimeoutInSecond.ToString();
            return Node;
        }

        /// <summary>
        /// Every attribute written by SaveToXml is required; a missing one throws
        /// NullReferenceException, and bad booleans or integers throw FormatException. Name goes
        /// through its property, so _RegistryName follows it; _IsVolatile stays false.
        /// </summary>
        public DatabaseConnection(XmlNode Node) {
            if (Node.Name != "DatabaseConnection") throw new XmlException(String.Format("Expected DatabaseConnection, read {0}", Node.Name));
            Name = Node.Attributes["Name"].Value;
            _DataSource = Node.Attributes["DataSource"].Value;
            _InitialCatalog = Node.Attributes["InitialCatalog"].Value;
            _ApplicationName = Node.Attributes["ApplicationName"].Value;
            _IntegratedSecurity = Node.Attributes["IntegratedSecurity"].Value;
            _UserId = Node.Attributes["UserId"].Value;
            _Password = Node.Attributes["Password"].Value;
            _IncludeInJobViewer = Boolean.Parse(Node.Attributes["IncludeInJobViewer"].Value);
            _OrderInJobViewer = Int32.Parse(Node.Attributes["OrderInJobViewer"].Value);
            _ConnectionTimeoutInSecond = Int32.Parse(Node.Attributes["ConnectionTimeoutInSecond"].Value);
        }

        public IList<string> ExecuteReaderAsStringList(string Query, int Timeout = 0) {
            List<string> Result = new List<string>();
            // This opens a new connection on InitialCatalog for each call and disposes it once all
            // rows are read.
            using(IDbConnection Conn = GetConnection()) {
                using(IDbCommand Cmd = Conn.CreateCommand()) {
                    Cmd.CommandText = Query;
                    // A Timeout of 0 lets the command run without a time limit.
                    Cmd.CommandTimeout = Timeout;
                    using(IDataReader Rdr = Cmd.ExecuteReader()) {
                        while(Rdr.Read()) {
                            // Only the first column of each row is kept; a DBNull value becomes an
                            // empty string.
                            Result.Add(Rdr[0].ToString());
                        }
                    }
                }
            }
            return Result;
        }
    }
}

// Stand-in for SqlPackage, which cannot run here. It takes the arguments of a publish, opens the
// dacpac and prints the objects it would publish, opens the target connection string to check
// that the server answers, prints its progress and exits 0; on any failure it prints an error
// line and exits 1. It changes nothing on the server.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace SqlPackageStandIn
{
    public static class Program
    {
        public static int Main(string[] Args)
        {
            try
            {
                var Options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var Arg in Args)
                {
                    int Colon = Arg.IndexOf(':');
                    // Only the /Name:Value form with full option names is read; SqlPackage also
                    // takes a leading '-' and short names such as /a, /sf and /tcs, which fail
                    // here.
                    if (!Arg.StartsWith("/") || Colon < 0)
                        throw new ArgumentException("Unexpected argument " + Arg);
                    var Name = Arg.Substring(1, Colon - 1);
                    var Value = Arg.Substring(Colon + 1);
                    if (Name.Equals("p", StringComparison.OrdinalIgnoreCase))
                    {
                        var Pair = Value.Split(new[] { '=' }, 2);
                        Properties[Pair[0]] = Pair.Length > 1 ? Pair[1] : string.Empty;
                    }
                    else
                        Options[Name] = Value;
                }
                if (!Options.TryGetValue("Action", out var Action) || !Action.Equals("Publish", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Only /Action:Publish is supported");
                if (!Options.TryGetValue("SourceFile", out var SourceFile))
                    throw new ArgumentException("/SourceFile is required");
                if (!Options.TryGetValue("TargetConnectionString", out var ConnectionString))
                    throw new ArgumentException("/TargetConnectionString is required");

                Console.WriteLine("Publishing to database '{0}' on server '{1}'.", new SqlConnectionStringBuilder(ConnectionString).InitialCatalog, new SqlConnectionStringBuilder(ConnectionString).DataSource);
                var Model = new XmlDocument();
                using (var Package = ZipFile.OpenRead(SourceFile))
                using (var Stream = Package.GetEntry("model.xml").Open())
                    Model.Load(Stream);
                var Elements = Model.DocumentElement["Model"].ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Element").ToList();

                Console.WriteLine("Initializing deployment (Start)");
                using (var Connection = new SqlConnection(ConnectionString))
                    Connection.Open();
                Console.WriteLine("Initializing deployment (Complete)");
                if (Properties.TryGetValue("CreateNewDatabase", out var CreateNew) && bool.Parse(CreateNew))
                    Console.WriteLine("Dropping and creating the database");
                Console.WriteLine("Updating database (Start)");
                foreach (var Element in Elements)
                {
                    var ElementName = Element.GetAttribute("Name");
                    Console.WriteLine("Creating {0} {1}...", Element.GetAttribute("Type").Replace("Sql", string.Empty), ElementName == string.Empty ? "(database)" : ElementName);
                }
                Console.WriteLine("Update complete.");
                Console.WriteLine("Updating database (Complete)");
                Console.WriteLine("Successfully published database.");
                return 0;
            }
            catch (Exception Ex)
            {
                Console.Error.WriteLine("*** " + Ex.Message);
                return 1;
            }
        }
    }
}

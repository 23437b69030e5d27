/*
 * Compiles every .sql file in the folder named by the first argument into one SQL Server 2019
 * model, validates it, and writes a dacpac to the path named by the second argument. Validation
 * errors go to standard error and end the run with exit code 1, before any package is written.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;

namespace ObvobexDb
{
    /// <summary>
    /// Builds the .sql files of a folder into a dacpac: ObvobexDb folder output.dacpac
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Args)
        {
            using (var Model = new TSqlModel(SqlServerVersion.Sql150, new TSqlModelOptions()))
            {
                // Ordinal order reads the files in the same sequence on every machine and culture.
                foreach (var File in Directory.GetFiles(Args[0], "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                    Model.AddObjects(System.IO.File.ReadAllText(File));
                var Errors = Model.Validate().Where(m => m.MessageType == DacMessageType.Error).ToList();
                foreach (var Error in Errors)
                    Console.Error.WriteLine(Error);
                if (Errors.Count > 0)
                    return 1;
                DacPackageExtensions.BuildPackage(Args[1], Model, new PackageMetadata { Name = "ObvobexDb", Version = "1.0" });
            }
            Console.WriteLine("Built " + Args[1]);
            return 0;
        }
    }
}

/*
 * Publishes the database package stored beside the running assembly to a target database, using a
 * sqlpackage tool unpacked from a zip found in the same folder. Deploy first calls
 * UnZipSqlPackage, which empties and refills a fixed folder under the temp path and records it in
 * _SqlPackageRunDirectory. It then builds a Publish command line with QuoteArgument and runs
 * sqlpackage.exe from that folder. Output and error lines are trimmed and passed on through
 * OutputLineReceived, and the end of standard output releases _OutputWaitHandle so that Deploy
 * waits for that stream to drain. A nonzero exit code becomes an exception.
 */
using ValraRen.Obvobex.Connection;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace ValraRen.Obvobex.SqlPackageWrapper
{
    public class Wrapper
    {
        public class OutputLineReceivedEventArgs : EventArgs
        {
            public string OutputLine { get; set; }
        }

        private DatabaseConnection _Connection;

        // Create the event using the EventHandler.
        public EventHandler<OutputLineReceivedEventArgs> OutputLineReceived;

        /// <summary>
        /// Shared with DataReceivedEventHandler, which sets it when standard output ends; it is
        /// created anew for each Deploy run and disposed afterwards.
        /// </summary>
        private AutoResetEvent _OutputWaitHandle;

        private string _AssemblyPath;
        private string _SqlPackageRunDirectory;
        private string _DacPacFile;
        private string _TargetDatabaseName;
        private bool _IsDropCreate;

        public Wrapper(DatabaseConnection Connection, string TargetDatabaseName, bool IsDropCreate)
        {
            // The package file and the sqlpackage zip are both looked up in this directory.
            _AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            _DacPacFile = Path.Combine(_AssemblyPath, "ObvobexDb.dacpac");

            _TargetDatabaseName = TargetDatabaseName;
            _Connection = Connection;

            _IsDropCreate = IsDropCreate;
        }

        private void DeleteDirectory(string Dir)
        {
            try
            {
                // Nominal mode, work most of time
                Directory.Delete(Dir, true);
            }
            catch (Exception)
            {
                // Workaround if error
                // The fallback waits for rmdir to finish; on failure it deletes subdirectories one
                // by one and then retries, and a failure in that retry propagates to the caller.
                using (Process ps = Process.Start("cmd.exe", $"/C rmdir /S /Q \"{Dir}\""))
                {
                    ps.WaitForExit();
                    if (ps.ExitCode != 0)
                    {
                        foreach (string subDir in Directory.GetDirectories(Dir))
                        {
                            // The recursion applies the same fallback to each subdirectory before
                            // the parent is deleted again.
                            DeleteDirectory(subDir);
                        }

                        Directory.Delete(Dir, true);
                    }
                }
            }
        }
        private void UnZipSqlPackage()
        {
            // Get sqlpackage ZIP file
            string[] Files = Directory.GetFiles(_AssemblyPath, "sqlpackage*.zip");

            if (Files == null || Files.Length == 0)
            {
                throw new FileNotFoundException($"Cannot find any sqlpackage zip file in {_AssemblyPath}");
            }

            // When several zips match, only the first one returned is used.
            string SqlPackageZipFile = Files[0];

            // The folder name is fixed, so every run reuses the same folder and overwrites the
            // previous extraction.
            _SqlPackageRunDirectory = Path.Combine(Path.GetTempPath(), "ObvobexSqlPackage");

            if (Directory.Exists(_SqlPackageRunDirectory))
            {
                OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = $"Delete directory {_SqlPackageRunDirectory}..." });

                // The folder is cleared first because ExtractToDirectory without overwrite throws
                // if a file it writes already exists.
                DeleteDirectory(_SqlPackageRunDirectory);

                OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = "Directory deleted" });
            }

            OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = $"Extract {SqlPackageZipFile} to {_SqlPackageRunDirectory}..." });
            using (ZipArchive archive = ZipFile.Open(SqlPackageZipFile, ZipArchiveMode.Read))
            {
                Directory.CreateDirectory(_SqlPackageRunDirectory);

                archive.ExtractToDirectory(_SqlPackageRunDirectory);
            }

            OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = "SqlPackage extracted" });
        }

        // Public sole function
        public void Deploy()
        {
            // Unzip sql package ZIP file
            UnZipSqlPackage();

            // Get path of sqlpackage.exe
            string SqlPackageExePath = Path.Combine(_SqlPackageRunDirectory, "sqlpackage.exe");

            // Link to current Connection string
            string SqlPackageArg = $"/Action:Publish {QuoteArgument($"/SourceFile:{_DacPacFile}")} {QuoteArgument($"/TargetConnectionString:{_Connection.GetConnectionString(false, _TargetDatabaseName)}")} /p:CreateNewDatabase={(_IsDropCreate ? "True" : "False")}";

            // Arguments go through QuoteArgument, so paths or connection strings that contain
            // spaces, quotes or trailing backslashes still arrive as single arguments.
            using (var p = new Process())
            {
                p.StartInfo.FileName = SqlPackageExePath;

                // With sqlpackage.exe running from _SqlPackageRunDirectory to avoid using debugger
                if (!string.IsNullOrEmpty(_SqlPackageRunDirectory))
                {
                    p.StartInfo.WorkingDirectory = _SqlPackageRunDirectory;
                }
                p.StartInfo.Arguments = SqlPackageArg;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = $"{SqlPackageExePath} {SqlPackageArg}" });

                _OutputWaitHandle = new AutoResetEvent(false);

                using (_OutputWaitHandle)
                {
                    // The handlers are attached before Start and the Begin...ReadLine calls, so no
                    // early lines are missed.
                    p.OutputDataReceived += DataReceivedEventHandler;
                    p.ErrorDataReceived += ErrorDataReceivedEventHandler;

                    p.Start();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // WaitForExit alone can return before every asynchronous line has been
                    // delivered, which is why the wait on the handle follows.
                    p.WaitForExit();

                    // To avoid delay in output stream and process end
                    _OutputWaitHandle.WaitOne();


                    if (p.ExitCode != 0)
                    {
                        throw new Exception($"SqlPackage exit code is {p.ExitCode}");
                    }
                }
            }
        }

        // Quote a single argument so that its content is passed to the process unchanged
        private static string QuoteArgument(string Value)
        {
            // Applies the Windows command-line convention. Backslashes are counted and emitted
            // only once the next character is known.
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in Value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n backslashes become 2n+1 so the quote stays literal. For
                // example, a\"b becomes "a\\\"b".
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped. For
            // example, C:\dir\ becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

        private void ErrorDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            // End of error stream is not the end of output
            if (e.Data == null)
            {
                // Only the null that ends standard output may set the handle. If this null were
                // forwarded, the handle could be set before standard output had finished.
                return;
            }

            // Error lines are reported the same way as output lines, so subscribers cannot tell
            // the two streams apart.
            DataReceivedEventHandler(sender, e);
        }

        private void DataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {
            // Received a null string at the end of output stream
            if (e.Data == null)
            {
                // A null Data value marks the end of the stream; setting the handle releases the
                // wait in Deploy.
                _OutputWaitHandle.Set();
                return;
            }

            // Clear uncessessary line ending for this execution
            string CurrentOutputData = e.Data.Replace("\r", "").Replace("\n", "");

            // Ignore blank line
            if (string.IsNullOrEmpty(CurrentOutputData))
            {
                // Lines that were empty or held only CR/LF are dropped and not raised.
                return;
            }

            OutputLineReceived?.Invoke(this, new OutputLineReceivedEventArgs() { OutputLine = CurrentOutputData });
        }

        private static StringBuilder MultiRowBuffer = new StringBuilder();
    }
}

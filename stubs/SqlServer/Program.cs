// Stand-in for SQL Server: starts the TDS listener on 127.0.0.1 (port 1433 unless --port says
// otherwise) with the answers under data/ (or --data).
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] Args)
        {
            int Port = 1433;
            string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i + 1 < Args.Length; i += 2)
            {
                if (Args[i] == "--port") Port = int.Parse(Args[i + 1]);
                else if (Args[i] == "--data") Data = Args[i + 1];
                else throw new ArgumentException("Unknown option " + Args[i]);
            }
            var Server = new TdsServer(new AnswerBook(Data, DateTime.Today), Port);
            Server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0} with the answers of {1}", Server.Port, Data);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

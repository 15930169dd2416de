// Stand-in for SQL Server (see TdsServer.cs): serves TDS on 127.0.0.1 and journals what it receives.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: SqlServerStandIn.exe PORT JOURNAL-FILE
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT JOURNAL-FILE");
                return 2;
            }
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + server.Port + ", journal " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

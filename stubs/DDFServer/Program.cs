// Stand-in for the online device-definition (DDF) library server: command-line host of LibraryServer.
using System;
using System.Threading;

namespace DDFServer
{
    /// <summary>
    /// Starts a LibraryServer at the given URL with each listed user, account type 1 when omitted,
    /// then blocks forever.
    /// </summary>
    public static class Program
    {
        /// <summary>DDFServer.exe [base URL, else env DDF_SERVER_URL] [user:password[:account type]]...</summary>
        public static int Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DDF_SERVER_URL");
            if (string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("usage: DDFServer.exe http://127.0.0.1:<port>/ user:password[:accounttype]...");
                return 1;
            }
            var server = new LibraryServer(url);
            for (int i = 1; i < args.Length; i++)
            {
                string[] user = args[i].Split(':');
                server.AddUser(user[0], user.Length > 1 ? user[1] : "", user.Length > 2 ? int.Parse(user[2]) : 1);
            }
            server.Start();
            Console.WriteLine("DDF library stand-in listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

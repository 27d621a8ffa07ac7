// Stand-in for the kernel server (Lumos.exe): it commands DMX hardware and is not rebuilt. It serves the GUI's
// sessions over IPC (ipc://LumosServer/SessionManager) until a GUI asks it to shut down (or Ctrl+C).
// usage: mono Lumos.exe [-minimized|-hidden] [-nonetwork]   (the start parameters of the GUI are accepted and ignored)
using System;

namespace Lumos.Kernel.StandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (KernelServer.IsOtherKernelRunning())
            {
                Console.WriteLine("A kernel already serves " + KernelServer.SessionManagerUrl);
                return 1;
            }
            // The kernel's log file, which the GUI lists (ResourceManager.allLogfiles) and opens as the kernel log.
            var logFile = new log4net.Appender.FileAppender
            {
                File = System.IO.Path.Combine(org.symefen.lumos.Kernel.Resource.FileDatasourceConstants.LUMOS_PROFILE_PATH_KERNEL, "Logs", "Lumos.log"),
                Layout = new log4net.Layout.PatternLayout("%date %message%newline")
            };
            logFile.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(logFile);
            using (var server = new KernelServer())
            {
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    server.ShutdownRequested.Set();
                };
                server.Start();
                server.ShutdownRequested.WaitOne();
                // Lets the RemoteShutdown call return to the GUI before the channel goes.
                System.Threading.Thread.Sleep(200);
                server.Log("Kernel stand-in stops");
            }
            return 0;
        }
    }
}

// Stand-in for the game server (which can't be had): it speaks the client's wire protocol on
// loopback and keeps no game rules.

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace BelsaNex.Stubs
{
    /// <summary>
    /// Command line: GameServer &lt;httpPort&gt; &lt;tcpPort&gt; [pushFile] [-- &lt;command&gt; [args...]].
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: GameServer <httpPort> <tcpPort> [pushFile] [-- <command> [args...]]";

        /// <summary>
        /// Starts the server, then either runs the command after "--" with the destination as its
        /// last argument, or serves until Ctrl+C or SIGTERM.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>The command's exit code, 0 after a signal, or 2 for wrong arguments.</returns>
        public static int Main(string[] args)
        {
            var separator = Array.IndexOf(args, "--");
            var ownCount = separator < 0 ? args.Length : separator;
            int httpPort;
            int tcpPort;
            if (ownCount < 2 || ownCount > 3
                || (separator >= 0 && separator == args.Length - 1)
                || !int.TryParse(args[0], out httpPort) || httpPort < 0 || httpPort > 65535
                || !int.TryParse(args[1], out tcpPort) || tcpPort < 0 || tcpPort > 65535)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var pushFile = ownCount == 3 ? args[2] : null;

            using (var server = new GameServer(httpPort, tcpPort, pushFile))
            {
                server.Start();
                Console.WriteLine("Game server stand-in at " + server.Destination + " (tcp " + server.TcpPort + ")");

                if (separator >= 0)
                {
                    var startInfo = new ProcessStartInfo(args[separator + 1]) { UseShellExecute = false };
                    for (var i = separator + 2; i < args.Length; i++)
                    {
                        startInfo.ArgumentList.Add(args[i]);
                    }
                    startInfo.ArgumentList.Add(server.Destination);
                    using (var process = Process.Start(startInfo))
                    {
                        process.WaitForExit();
                        return process.ExitCode;
                    }
                }

                using (var stop = new ManualResetEventSlim(false))
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
                {
                    stop.Wait();
                }
                return 0;
            }
        }
    }
}

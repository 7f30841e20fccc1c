// Plain stand-in for a sign-in service (the sign-on service 012 CyvaVio.DesktopCosi calls): the program.
//   mono OnePassServer.exe <port> [--seed <file>]
// listens on http://127.0.0.1:<port>/ until it is stopped (Ctrl+C or SIGTERM). The seed file (JSON,
// SeedData: {"ApiKeys":[{"Key","Secret"}],"Users":[{"UserName","Password","EmailAddress",
// "RegisteredProducts":[{"ProductCode","RegistrationKeys":[{"RegistrationKey"}]}]}]}) can also be
// posted to /stub/seed while it runs.
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace OnePassServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string seed = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed" && i + 1 < args.Length)
                    seed = args[++i];
                else if (!int.TryParse(args[i], out port))
                    port = 0;
            }
            if (port <= 0)
            {
                Console.Error.WriteLine("usage: OnePassServer.exe <port> [--seed <file>]");
                return 2;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (var service = new SignOnService(port))
            {
                if (seed != null)
                {
                    using (var file = File.OpenRead(seed))
                        service.State.Seed((SeedData)new DataContractJsonSerializer(typeof(SeedData)).ReadObject(file));
                }
                service.Start();
                Console.WriteLine("OnePassServer (plain stand-in for a sign-in service) listening on {0}/", service.BaseUrl);
                stop.WaitOne();
            }
            return 0;
        }
    }
}

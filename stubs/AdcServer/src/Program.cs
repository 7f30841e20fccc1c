// Stand-in for the product's web service (ADC), which can't be had: the program.
//   mono AdcServer.exe [port] [--data <folder>] [--firm <default firm name>] [--listing-seconds <n>]
// listens on http://127.0.0.1:<port>/ (default 8181) until it is stopped (Ctrl+C or SIGTERM).
using System;
using System.Threading;

namespace AdcServer
{
    public static class Program
    {
        public const int DefaultPort = 8181;

        public static int Main(string[] args)
        {
            var port = DefaultPort;
            var data = "adc-data";
            var firm = "Local Firm";
            int? listingSeconds = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--firm": firm = args[++i]; break;
                    case "--listing-seconds": listingSeconds = int.Parse(args[++i]); break;
                    default:
                        int value;
                        if (!int.TryParse(args[i], out value))
                        {
                            Console.Error.WriteLine("usage: AdcServer.exe [port] [--data <folder>] [--firm <default firm>] [--listing-seconds <n>]");
                            return 2;
                        }
                        port = value;
                        break;
                }
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (var service = new AdcService(port, data, firm))
            {
                if (listingSeconds != null) service.ListingLifetime = TimeSpan.FromSeconds(listingSeconds.Value);
                service.Start();
                Console.WriteLine("AdcServer (stand-in for the product's web service) listening on {0}/, data in {1}", service.BaseUrl, service.Store.DataDirectory);
                stop.WaitOne();
            }
            return 0;
        }
    }
}

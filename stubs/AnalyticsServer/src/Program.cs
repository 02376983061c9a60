// Stand-in for the analytics servers (see AnalyticsServer.cs).
// Usage: mono AnalyticsServer.exe <port> [record file]   (port 0 picks a free one)
using System;

namespace Ixtelin.Stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: AnalyticsServer.exe <port> [record file]");
                return 2;
            }
            using (var server = new AnalyticsServer(port, args.Length > 1 ? args[1] : null))
            {
                server.RunUntilCancelled(string.Format("Analytics stand-in: IXTELIN_BigDataCredentialUrl={0} IXTELIN_KinesisServiceUrl={1}", server.CredentialUrl, server.StreamUrl));
            }
            return 0;
        }
    }
}

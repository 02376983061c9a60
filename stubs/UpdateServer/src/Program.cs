// Stand-in for the vendor's update/manifest server (see UpdateServer.cs).
// Usage: mono UpdateServer.exe <port> <data folder>   (port 0 picks a free one)
using System;

namespace Ixtelin.Stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <port> <data folder>");
                return 2;
            }
            using (var server = new UpdateServer(port, args[1]))
            {
                server.RunUntilCancelled(string.Format("Update server on {0} (check: {0}update, files: {0}files/), data: {1}", server.BaseUrl, server.DataFolder));
            }
            return 0;
        }
    }
}

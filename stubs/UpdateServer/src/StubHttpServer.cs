// The HTTP listener the stand-in servers share (update server, update service, analytics): it listens
// on 127.0.0.1 only, at the given port (0 picks a free one), and hands each request to Handle on a
// pool thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixtelin.Stubs
{
    public abstract class StubHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected StubHttpServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseUrl);
        }

        public int Port { get; private set; }
        public string BaseUrl { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = GetType().Name }.Start();
        }

        /// <summary>For the stand-ins' Main: starts, prints the banner and serves until Ctrl+C.</summary>
        public void RunUntilCancelled(string banner)
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Start();
            Console.WriteLine(banner);
            stop.WaitOne();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        protected abstract void Handle(HttpListenerContext context);

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }
    }
}

// Stand-in for the app's web API, as a program: `ApiServer --port N --pem PATH` writes the
// certificate to PATH, serves the proxy on 127.0.0.1:N (0: a free port), prints the port and
// "ready", and runs until its standard input closes or it is killed.
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			int port = 0;
			string pem = Path.Combine (Path.GetTempPath (), "apiserver-cert.pem");
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args [i] == "--port")
					port = int.Parse (args [i + 1]);
				else if (args [i] == "--pem")
					pem = args [i + 1];
				else {
					Console.Error.WriteLine ("usage: ApiServer --port N --pem PATH");
					return 2;
				}
			}
			using (var server = Server.Start (port, pem)) {
				Console.WriteLine ("port " + server.ProxyPort);
				Console.WriteLine ("ready");
				Console.Out.Flush ();
				var done = new ManualResetEventSlim ();
				AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set ();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set (); };
				new Thread (() => {
					while (Console.In.ReadLine () != null) {
					}
					done.Set ();
				}) { IsBackground = true }.Start ();
				done.Wait ();
			}
			return 0;
		}
	}
}

using System;
using System.IO;
using MivaTec;
using StandIn;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace MivaTec.Tests
{
	/// <summary>Starts the web API stand-in once for the tests, on the port test.runsettings names.
	/// xunit makes it once for the collection: a test class resets the server's data in its constructor.</summary>
	public sealed class ServerFixture : IDisposable
	{
		static ApiServer.Server server;
		public ApiServer.Server Server { get { return server; } }

		public ServerFixture ()
		{
			// The port is the one of the proxy that test.runsettings gives the test process.
			server = server ?? ApiServer.Server.Start (new Uri (Environment.GetEnvironmentVariable ("http_proxy")).Port, Path.Combine (AppContext.BaseDirectory, "apiserver.pem"));
		}

		public void Dispose () { }
	}

	[CollectionDefinition ("server")]
	public class ServerCollection : ICollectionFixture<ServerFixture> { }

	/// <summary>A new phone with an empty data folder, the app installed on it.</summary>
	public sealed class Device : IDisposable
	{
		public readonly Phone Phone = new Phone (typeof (MainActivity).Assembly);

		public static Device Started ()
		{
			var d = new Device ();
			d.Phone.Launch ();
			return d;
		}

		public string Run (params string [] commands)
		{
			string output = "";
			foreach (var c in commands)
				output = Phone.Run (c);
			return output;
		}

		public string Expect (string text, int seconds = 20) { return Phone.Expect (text, seconds); }

		public void Dispose ()
		{
			Phone.Dispose ();
			Directory.Delete (Phone.DataDir, true);
		}
	}
}

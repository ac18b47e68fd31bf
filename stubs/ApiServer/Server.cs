// Stand-in for the app's web API hosts (www.api-server.example, www.maker.example,
// www.milalor.example): Kestrel on an internal loopback port serves api.php and /images, and one
// public loopback port acts as the HTTP proxy the app is pointed at. A plain absolute-form request
// is passed to Kestrel as it came; a CONNECT is answered 200, TLS is ended here with a self-signed
// certificate for the hosts (written as PEM before serving) and the plain stream goes to Kestrel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
	public class Server : IDisposable
	{
		public static readonly string[] HostNames = {
			"www.api-server.example", "www.maker.example", "www.milalor.example",
			"api-server.example", "maker.example", "milalor.example"
		};

		readonly object gate = new object ();
		Data data;
		WebApplication app;
		TcpListener listener;
		CancellationTokenSource stop = new CancellationTokenSource ();

		/// <summary>The in-memory data every request reads and writes; a test may change it or replace it.</summary>
		public Data Data {
			get { return data; }
			set { lock (gate) data = value; }
		}
		/// <summary>The proxy's port on 127.0.0.1 (the one given, or the one chosen when 0 was given).</summary>
		public int ProxyPort { get; private set; }
		/// <summary>Kestrel's internal port on 127.0.0.1.</summary>
		public int KestrelPort { get; private set; }
		public X509Certificate2 Certificate { get; private set; }
		/// <summary>Every command received, in order (cmd field), for tests that check what the app sent.</summary>
		public List<string> Received { get; } = new List<string> ();

		/// <summary>Loads data.json next to the assembly, writes the certificate to pemPath, starts serving.</summary>
		public static Server Start (int proxyPort, string pemPath)
		{
			var s = new Server ();
			s.data = Data.Load (Data.DefaultPath);
			s.Certificate = MakeCertificate ();
			var dir = Path.GetDirectoryName (Path.GetFullPath (pemPath));
			Directory.CreateDirectory (dir);
			File.WriteAllText (pemPath, s.Certificate.ExportCertificatePem () + "\n");
			s.listener = new TcpListener (IPAddress.Loopback, proxyPort);
			s.listener.Start ();
			s.ProxyPort = ((IPEndPoint)s.listener.LocalEndpoint).Port;
			try {
				s.StartKestrel ();
			} catch {
				s.listener.Stop ();
				throw;
			}
			Task.Run (s.AcceptLoop);
			return s;
		}

		/// <summary>Puts the seed data back (data.json) and forgets the commands received.</summary>
		public void Reset ()
		{
			lock (gate) {
				data = Data.Load (Data.DefaultPath);
				Received.Clear ();
			}
		}

		public void Stop ()
		{
			if (stop.IsCancellationRequested)
				return;
			stop.Cancel ();
			try { listener?.Stop (); } catch { }
			try { app?.StopAsync ().GetAwaiter ().GetResult (); } catch { }
			try { ((IDisposable)app)?.Dispose (); } catch { }
		}

		public void Dispose ()
		{
			Stop ();
		}

		static X509Certificate2 MakeCertificate ()
		{
			using (var rsa = RSA.Create (2048)) {
				var req = new CertificateRequest ("CN=MivaTec API stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				req.CertificateExtensions.Add (new X509BasicConstraintsExtension (true, false, 0, true));
				req.CertificateExtensions.Add (new X509KeyUsageExtension (
					X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
				req.CertificateExtensions.Add (new X509EnhancedKeyUsageExtension (new OidCollection { new Oid ("1.3.6.1.5.5.7.3.1") }, false));
				var san = new SubjectAlternativeNameBuilder ();
				foreach (var h in HostNames)
					san.AddDnsName (h);
				req.CertificateExtensions.Add (san.Build ());
				req.CertificateExtensions.Add (new X509SubjectKeyIdentifierExtension (req.PublicKey, false));
				var now = DateTimeOffset.UtcNow;
				using (var cert = req.CreateSelfSigned (now.AddDays (-2), now.AddYears (5)))
					return X509CertificateLoader.LoadPkcs12 (cert.Export (X509ContentType.Pfx), null);
			}
		}

		void StartKestrel ()
		{
			var builder = WebApplication.CreateEmptyBuilder (new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.WebHost.UseKestrelCore ().ConfigureKestrel (o => o.Listen (IPAddress.Loopback, 0));
			builder.Logging.ClearProviders ();
			builder.Services.AddSingleton<IHostLifetime, QuietLifetime> ();	// signals stay the process's own
			builder.Services.AddRoutingCore ();
			app = builder.Build ();
			app.UseRouting ();
			app.MapPost ("/MivaTec_api/api/api.php", HandleApi);
			app.MapGet ("/images/{**name}", (HttpContext ctx, string name) => {
				byte[] bytes;
				lock (gate)
					data.Images.TryGetValue (Path.GetFileName (name ?? string.Empty), out bytes);
				return Results.Bytes (bytes ?? Images.Placeholder (name), "image/jpeg");
			});
			app.StartAsync ().GetAwaiter ().GetResult ();
			var address = app.Services.GetService (typeof(IServer)) is IServer srv ? srv.Features.Get<IServerAddressesFeature> ().Addresses.First () : null;
			KestrelPort = new Uri (address).Port;
		}

		class QuietLifetime : IHostLifetime
		{
			public Task WaitForStartAsync (CancellationToken cancellationToken) { return Task.CompletedTask; }
			public Task StopAsync (CancellationToken cancellationToken) { return Task.CompletedTask; }
		}

		async Task HandleApi (HttpContext ctx)
		{
			var form = new Dictionary<string, string> ();
			Api.Upload file = null;
			if (ctx.Request.HasFormContentType) {
				var f = await ctx.Request.ReadFormAsync ();
				foreach (var kv in f)
					form [kv.Key] = kv.Value.ToString ();
				var posted = f.Files.GetFile ("file") ?? f.Files.FirstOrDefault ();
				if (posted != null) {
					var ms = new MemoryStream ();
					await posted.CopyToAsync (ms);
					file = new Api.Upload { Name = posted.FileName, Bytes = ms.ToArray () };
				}
			}
			string body;
			int status = 200;
			lock (gate) {
				form.TryGetValue ("cmd", out var cmd);
				Received.Add (cmd ?? string.Empty);
				try {
					body = Api.Handle (data, form, file);
				} catch (Api.UnknownCommandException e) {
					status = 500;
					body = e.Message;
				} catch (Exception e) {
					status = 500;
					body = e.Message;
					Console.Error.WriteLine ("ApiServer: " + cmd + ": " + e);
				}
			}
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
			await ctx.Response.WriteAsync (body, Encoding.UTF8);
		}

		async Task AcceptLoop ()
		{
			while (!stop.IsCancellationRequested) {
				TcpClient client;
				try {
					client = await listener.AcceptTcpClientAsync (stop.Token);
				} catch {
					return;
				}
				_ = Task.Run (() => Proxy (client));
			}
		}

		/// <summary>One client connection of the proxy.</summary>
		async Task Proxy (TcpClient client)
		{
			using (client) {
				try {
					client.NoDelay = true;
					var net = client.GetStream ();
					var head = new MemoryStream ();
					var buf = new byte [8192];
					int end = -1;
					while (end < 0) {
						int r = await net.ReadAsync (buf, 0, buf.Length, stop.Token);
						if (r == 0)
							return;
						head.Write (buf, 0, r);
						end = IndexOfEndOfHead (head.GetBuffer (), (int)head.Length);
						if (end < 0 && head.Length > 65536)
							return;
					}
					var bytes = head.ToArray ();
					string first = Encoding.ASCII.GetString (bytes, 0, Math.Max (0, Array.IndexOf (bytes, (byte)'\r')));
					if (first.StartsWith ("CONNECT ", StringComparison.OrdinalIgnoreCase)) {
						var ok = Encoding.ASCII.GetBytes ("HTTP/1.1 200 Connection Established\r\n\r\n");
						await net.WriteAsync (ok, 0, ok.Length, stop.Token);
						using (var tls = new SslStream (net, false)) {
							await tls.AuthenticateAsServerAsync (new SslServerAuthenticationOptions {
								ServerCertificate = Certificate,
								ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 }
							}, stop.Token);
							// Bytes the client sent after the CONNECT head (none, as clients wait for the 200) would be TLS.
							await Relay (tls, new byte [0]);
						}
					} else {
						await Relay (net, bytes);
					}
				} catch {
					// A client gone or a handshake refused ends that connection only.
				}
			}
		}

		static int IndexOfEndOfHead (byte[] b, int length)
		{
			for (int i = 0; i + 3 < length; i++)
				if (b [i] == '\r' && b [i + 1] == '\n' && b [i + 2] == '\r' && b [i + 3] == '\n')
					return i + 4;
			return -1;
		}

		/// <summary>Passes the client's stream to Kestrel and back until Kestrel or the client closes.</summary>
		async Task Relay (Stream client, byte[] already)
		{
			using (var kestrel = new TcpClient ()) {
				kestrel.NoDelay = true;
				await kestrel.ConnectAsync (IPAddress.Loopback, KestrelPort);
				var k = kestrel.GetStream ();
				await k.WriteAsync (already, 0, already.Length);
				var up = Task.Run (async () => {
					try {
						await client.CopyToAsync (k, stop.Token);
						kestrel.Client.Shutdown (SocketShutdown.Send);
					} catch { }
				});
				try {
					await k.CopyToAsync (client, stop.Token);
					await client.FlushAsync ();
				} catch { }
			}
		}
	}
}

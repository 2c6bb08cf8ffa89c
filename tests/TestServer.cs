/*
 * Hosts an HttpListener on a port probed free just before, with a background loop that hands each
 * accepted context to Serve without awaiting it, so a delayed answer does not hold back later
 * requests. Serve records the request and its full body, then asks the test's answer function,
 * waits the delay and writes the reply.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace UnityRest.Tests
{
	/// <summary>
	/// Serves HTTP on 127.0.0.1 at a free port, answering each request as the test says and
	/// recording what arrived.
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener ();
		public readonly string Url = "http://127.0.0.1:" + FreePort () + "/";
		public readonly ConcurrentQueue<(HttpListenerRequest request, byte[] body)> Received = new ConcurrentQueue<(HttpListenerRequest, byte[])> ();

		public TestServer (Func<HttpListenerRequest, (int status, string body, int delay)> answer)
		{
			listener.Prefixes.Add (Url);
			listener.Start ();
			Task.Run (async () =>
			{
				while (true)
					_ = Serve (await listener.GetContextAsync (), answer);
			});
		}

		async Task Serve (HttpListenerContext context, Func<HttpListenerRequest, (int status, string body, int delay)> answer)
		{
			var body = new MemoryStream ();
			await context.Request.InputStream.CopyToAsync (body);
			// Recorded before the delay, so a request counts as received even when the client
			// gives up on it.
			Received.Enqueue ((context.Request, body.ToArray ()));
			var (status, text, delay) = answer (context.Request);
			await Task.Delay (delay);
			context.Response.StatusCode = status;
			await context.Response.OutputStream.WriteAsync (Encoding.UTF8.GetBytes (text));
			context.Response.Close ();
		}

		public static int FreePort ()
		{
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			var port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop ();
			return port;
		}

		/// <summary>
		/// Runs frames, as Unity's player loop would, until the condition holds.
		/// </summary>
		public static void RunFrames (Func<bool> until)
		{
			// The 15 s cap turns a callback that never comes into a failed assert instead of a
			// hung test.
			var limit = DateTime.Now.AddSeconds (15);
			while (!until ())
			{
				Assert.True (DateTime.Now < limit, "no callback came");
				MonoBehaviour.RunFrame ();
				Thread.Sleep (5);
			}
		}

		public void Dispose ()
		{
			listener.Close ();
		}
	}
}

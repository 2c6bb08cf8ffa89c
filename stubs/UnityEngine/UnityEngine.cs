// A plain stand-in for the Unity engine, holding only the members src/ calls. Coroutines advance when
// the host calls MonoBehaviour.RunFrame, as Unity's player loop would; WWW sends real HTTP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class Coroutine
	{
		internal IEnumerator routine;
		internal Coroutine waitingFor;
		internal bool done;

		internal void Step ()
		{
			// Only a yielded Coroutine holds the routine back here; any other yielded value, a WWW
			// included, resumes it on the next frame, whereas Unity waits for a yielded WWW to
			// finish.
			if (waitingFor != null && !waitingFor.done)
				return;
			waitingFor = null;
			if (routine.MoveNext ())
				waitingFor = routine.Current as Coroutine;
			else
				done = true;
		}
	}

	public class MonoBehaviour
	{
		static readonly List<Coroutine> running = new List<Coroutine> ();

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			var coroutine = new Coroutine { routine = routine };
			coroutine.Step ();
			if (!coroutine.done)
				running.Add (coroutine);
			return coroutine;
		}

		/// <summary>
		/// The host's part: runs one frame, stepping each running coroutine once.
		/// </summary>
		public static void RunFrame ()
		{
			foreach (var coroutine in running.ToArray ())
				coroutine.Step ();
			running.RemoveAll (c => c.done);
		}

		public static void print (object message)
		{
			Console.WriteLine (message);
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew ();

		/// <summary>
		/// Reads the stopwatch on each call, so the value moves within a frame, unlike Unity's
		/// Time.time, which stays fixed for the whole frame.
		/// </summary>
		public static float time { get { return (float) clock.Elapsed.TotalSeconds; } }
	}

	public class WWWForm
	{
		readonly List<(string name, string text, byte[] bytes)> fields = new List<(string, string, byte[])> ();
		readonly string boundary = Guid.NewGuid ().ToString ("N");

		bool multipart { get { return fields.Any (f => f.text == null); } }

		public void AddField (string fieldName, string value)
		{
			fields.Add ((fieldName, value, Encoding.UTF8.GetBytes (value)));
		}

		public void AddBinaryData (string fieldName, byte[] contents)
		{
			fields.Add ((fieldName, null, contents));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var type = multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
				return new Dictionary<string, string> { { "Content-Type", type } };
			}
		}

		public byte[] data
		{
			get
			{
				if (!multipart)
					return Encoding.UTF8.GetBytes (string.Join ("&", fields.Select (f => Uri.EscapeDataString (f.name) + "=" + Uri.EscapeDataString (f.text))));
				var body = new MemoryStream ();
				Action<string> write = s => { var b = Encoding.UTF8.GetBytes (s); body.Write (b, 0, b.Length); };
				foreach (var f in fields)
				{
					write ("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
					write (f.text == null ? "; filename=\"" + f.name + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" : "\r\n\r\n");
					body.Write (f.bytes, 0, f.bytes.Length);
					write ("\r\n");
				}
				write ("--" + boundary + "--\r\n");
				return body.ToArray ();
			}
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient ();
		readonly CancellationTokenSource cancel = new CancellationTokenSource ();
		volatile bool done;
		string body = "", failure = "";

		public WWW (string url, byte[] postData, Dictionary<string, string> headers)
		{
			Send (url, postData, headers);
		}

		async void Send (string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var message = new HttpRequestMessage (postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
					message.Content = new ByteArrayContent (postData);
				foreach (var header in headers)
				{
					if (!message.Headers.TryAddWithoutValidation (header.Key, header.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation (header.Key, header.Value);
				}
				using (var reply = await client.SendAsync (message, cancel.Token).ConfigureAwait (false))
				{
					body = Encoding.UTF8.GetString (await reply.Content.ReadAsByteArrayAsync ().ConfigureAwait (false));
					if (!reply.IsSuccessStatusCode)
						failure = (int) reply.StatusCode + " " + reply.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }

		public string text { get { return body; } }

		public string error { get { return failure; } }

		public void Dispose ()
		{
			cancel.Cancel ();
		}
	}
}

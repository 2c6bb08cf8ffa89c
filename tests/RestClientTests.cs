/*
 * Drives RestClient against a local TestServer: each test builds a request, sends it through a new
 * client and runs frames until the callback has set a response, then checks what the server
 * recorded and what the callback received. Send and SendForItem wrap that init, execute and
 * run-frames sequence.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace UnityRest.Tests
{
	public class Item
	{
		public int id;
		public string name;
	}

	public class RestClientTests
	{
		static RestResponse Send (string baseUrl, RestRequest request, float timeout = 0)
		{
			var client = new RestClient ();
			client.Init (baseUrl, timeout);
			RestResponse response = null;
			client.ExecuteAsync (request, r => response = r);
			TestServer.RunFrames (() => response != null);
			return response;
		}

		/// <summary>
		/// The server answers 200 at once, so any error on the response comes from mapping body to
		/// Item.
		/// </summary>
		static RestResponse<Item> SendForItem (string body)
		{
			using (var server = new TestServer (r => (200, body, 0)))
			{
				var client = new RestClient ();
				client.Init (server.Url);
				RestResponse<Item> response = null;
				client.ExecuteAsync<Item> (new RestRequest ("items", Method.GET), r => response = r);
				TestServer.RunFrames (() => response != null);
				return response;
			}
		}

		[Fact]
		public void GetSendsPathQueryAndHeaders ()
		{
			using (var server = new TestServer (r => (200, "", 0)))
			{
				var request = new RestRequest ("items", Method.GET);
				request.AddParameter ("q", "a b&c");
				request.AddGetParameter ("tag", 1);
				request.AddGetParameter ("tag", 2);
				request.AddHeader ("X-Token", "secret");

				Assert.False (Send (server.Url, request).error);
				var received = server.Received.Single ().request;
				// The space and & in a b&c are percent-encoded so the & cannot split the query,
				// and both tag values are kept in the order they were added.
				Assert.Equal ("/items?q=a%20b%26c&tag=1&tag=2", received.RawUrl);
				Assert.Equal ("secret", received.Headers ["X-Token"]);
			}
		}

		[Fact]
		public void ExecuteAsyncOfTMapsJson ()
		{
			var response = SendForItem ("{\"id\": 5, \"name\": \"apple\"}");
			Assert.False (response.error);
			Assert.Equal (5, response.data.id);
			Assert.Equal ("apple", response.data.name);
		}

		[Theory]
		[InlineData ("not json")]
		[InlineData ("{\"name\": {}}")]
		public void ReplyThatDoesNotMapToTCallsBackWithError (string body)
		{
			// Neither plain text nor a name holding an object maps to Item; the test wants error
			// set, a message, and no data at all.
			var response = SendForItem (body);
			Assert.True (response.error);
			Assert.False (string.IsNullOrEmpty (response.errorMessage));
			Assert.Null (response.data);
		}

		/// <summary>
		/// With no Content-Type header the form goes out URL-encoded; a header set on the request
		/// replaces the type, while the body stays form-encoded.
		/// </summary>
		[Theory]
		[InlineData (null, "application/x-www-form-urlencoded")]
		[InlineData ("text/plain", "text/plain")]
		public void PostSendsUrlEncodedForm (string contentType, string expected)
		{
			using (var server = new TestServer (r => (200, "", 0)))
			{
				var request = new RestRequest ("items", Method.POST);
				request.AddParameter ("name", "x y");
				request.AddParameter ("count", 3);
				if (contentType != null)
					request.AddHeader ("Content-Type", contentType);

				Assert.False (Send (server.Url, request).error);
				var (received, body) = server.Received.Single ();
				Assert.Equal (expected, received.ContentType);
				Assert.Equal ("name=x%20y&count=3", Encoding.UTF8.GetString (body));
			}
		}

		[Fact]
		public void PostWithBinaryFieldSendsMultipart ()
		{
			using (var server = new TestServer (r => (200, "", 0)))
			{
				var request = new RestRequest ("upload", Method.POST);
				// A byte field turns the form multipart; Latin-1 maps each byte to the char of
				// equal value, so the bytes 0, 1, 200 and 255 show up unchanged in the decoded
				// body.
				request.AddData ("file", new byte[] { 0, 1, 200, 255 });

				Assert.False (Send (server.Url, request).error);
				var (received, body) = server.Received.Single ();
				Assert.StartsWith ("multipart/form-data; boundary=", received.ContentType);
				Assert.Contains ("\0\u0001\u00c8\u00ff", Encoding.Latin1.GetString (body));
			}
		}

		[Fact]
		public void PostWithRawDataSendsOnlyThoseBytes ()
		{
			using (var server = new TestServer (r => (200, "", 0)))
			{
				var request = new RestRequest ("raw", Method.POST);
				request.AddParameter ("name", "n");
				// Raw data replaces the form, so name must not reach the server.
				request.AddData (new byte[] { 7, 8, 9 });

				Assert.False (Send (server.Url, request).error);
				Assert.Equal (new byte[] { 7, 8, 9 }, server.Received.Single ().body);
			}
		}

		[Fact]
		public void ErrorStatusAndUnreachableServerReportErrors ()
		{
			using (var server = new TestServer (r => (404, "no such item", 0)))
			{
				var response = Send (server.Url, new RestRequest ("items", Method.GET));
				Assert.True (response.error);
				Assert.Equal ("404 Not Found no such item", response.errorMessage);
			}
			var unreachable = Send ("http://127.0.0.1:" + TestServer.FreePort () + "/", new RestRequest ("items", Method.GET));
			Assert.True (unreachable.error);
		}

		[Fact]
		public void LateReplyTimesOut ()
		{
			// The reply comes after 3000 ms but the timeout is 0.5 s, so the callback must report
			// timeout first.
			using (var server = new TestServer (r => (200, "", 3000)))
			{
				var response = Send (server.Url, new RestRequest ("slow", Method.GET), 0.5f);
				Assert.True (response.error);
				Assert.Equal ("timeout", response.errorMessage);
			}
		}

		[Fact]
		public void EachRequestHasItsOwnTimeout ()
		{
			// With a 2 s timeout, slow answers after 5 s and later, sent once 1.2 s have passed,
			// answers after 1.2 s more. A single timer from the first request would stop later at
			// 2 s; one per request gives it until about 3.2 s, so it succeeds while slow times
			// out.
			using (var server = new TestServer (r => (200, "", r.RawUrl == "/slow" ? 5000 : 1200)))
			{
				var client = new RestClient ();
				client.Init (server.Url, 2);
				RestResponse slow = null, later = null;
				client.ExecuteAsync (new RestRequest ("slow", Method.GET), r => slow = r);
				var start = UnityEngine.Time.time;
				TestServer.RunFrames (() => UnityEngine.Time.time - start > 1.2f);
				client.ExecuteAsync (new RestRequest ("later", Method.GET), r => later = r);
				TestServer.RunFrames (() => slow != null && later != null);

				Assert.Equal ("timeout", slow.errorMessage);
				Assert.False (later.error);
			}
		}
	}
}

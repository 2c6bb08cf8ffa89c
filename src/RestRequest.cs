/*
 * Holds one request's URL, verb, headers, query pairs, form fields and raw body, which RestClient
 * reads to build its handle.
 */
using System.Collections.Generic;

namespace UnityRest
{
	public class RestRequest
	{
		private string url;
		public List<KeyValuePair<string, object>> parameters {get; private set; }
		public Dictionary<string, string> headers { get; private set; }
		private QueryStringBuilder getParameters;
		public UnityEngine.WWWForm postParameters;
		public Method method;
		public byte[] data;

		public RestRequest(string url, Method method)
		{
			this.url = url;
			this.method = method;

			getParameters = new QueryStringBuilder();
			postParameters = new UnityEngine.WWWForm ();
			parameters = new List<KeyValuePair<string, object>> ();
			headers = new Dictionary<string, string>();
			data = null;
		}

		/// <summary>
		/// GET values go to the query string, other verbs to the form as ToString text; every call
		/// is also recorded in parameters, and a null value throws.
		/// </summary>
		public void AddParameter (string name, object value)
		{
			if (method == Method.GET) 
			{
				AddGetParameter (name, value);
			} 
			else
			{
				postParameters.AddField(name, value.ToString());
			}

			parameters.Add (new KeyValuePair<string, object> (name, value));
		}

		public void AddGetParameter (string name, object value)
		{
			getParameters.Add (name, value.ToString ());
		}

		public void AddData (string fieldname, byte[] data)
		{
			postParameters.AddBinaryData(fieldname, data);
		}

		/// <summary>
		/// In RestClient this replaces the form as the POST payload.
		/// </summary>
		public void AddData (byte[] data)
		{
			this.data = data;	
		}

		public void AddHeader(string name, string value)
		{
			headers [name] = value;
		}

		/// <summary>
		/// With url "/items" and q=1 this gives "/items?q=1"; with no query pairs the url is
		/// returned unchanged.
		/// </summary>
		public override string ToString ()
		{
			if (getParameters.Count > 0) {
				return url + "?" + getParameters.ToString ();
			} else {
				return url;
			}
		}

	}
}

/*
 * Runs each RestRequest as a coroutine on this MonoBehaviour through Unity's WWW and hands a
 * RestResponse to the callback. Init sets the base URL and an optional timeout. Each run builds
 * the handle, waits in CheckTimeout, then reports a timeout, a transport error or success. The
 * generic path also maps the reply from JSON to T. The timedOut set is shared between CheckTimeout
 * and the request coroutines to flag abandoned handles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace UnityRest
{
	public delegate void ResponseDelegate(RestResponse response);
	public delegate void ResponseDelegate<T>(RestResponse<T> response);

	public class RestClient : MonoBehaviour
	{
		/// <summary>
		/// Joined straight onto each request's ToString, with no separator added.
		/// </summary>
		private string BaseUrl;
		/// <summary>
		/// Seconds; zero or less turns the timeout check off.
		/// </summary>
		private float timeout;
		private HashSet<WWW> timedOut = new HashSet<WWW> ();

		/// <summary>
		/// Resets the timeout to zero, so calling this after the two-argument Init clears it.
		/// </summary>
		public void Init(string baseUrl)
		{
			this.BaseUrl = baseUrl;
			timeout = 0;
		}

		public void Init(string baseUrl, float timeout)
		{
			Init (baseUrl);
			this.timeout = timeout;
		}
			
		public void ExecuteAsync(RestRequest request, ResponseDelegate callback)
		{
			StartCoroutine(RequestEnumerator(request, callback));
		}

		public void ExecuteAsync<T>(RestRequest request, ResponseDelegate<T> callback)
		{
			StartCoroutine(RequestEnumerator (request, callback));
		}

		private IEnumerator RequestEnumerator(RestRequest request, ResponseDelegate callback)
		{
			WWW www;
			if (request.method == Method.POST)
			{
				var postHeaders = request.postParameters.headers;
				// Request headers overwrite form headers of the same name.
				foreach (var header in request.headers)
				{
					postHeaders [header.Key] = header.Value;
				}

				// A raw body from AddData replaces the form fields as payload.
				if (request.data != null) {
					www = new WWW (BaseUrl + request.ToString (), request.data, postHeaders);
				} else {
					www = new WWW (BaseUrl + request.ToString (), request.postParameters.data, postHeaders);
				}
			}
			else
			{
				// Any verb other than POST goes out as GET with no body.
				www = new WWW (BaseUrl + request.ToString (), null, request.headers);
			}

			// Создание задачи для отмены запроса по таймауту
			yield return StartCoroutine (CheckTimeout (www));

			var response = new RestResponse ();

			// Remove both tests and clears the mark; CheckTimeout has already disposed this
			// handle.
			if (timedOut.Remove (www))
			{
				response.error = true;
				response.errorMessage = "timeout";
				callback.Invoke (response);
				yield break;
			}

			if (!string.IsNullOrEmpty (www.error))
			{
				// Ошибка при выполнении запроса
				response.error = true;
				// Appends the server's reply text to the transport error.
				response.errorMessage = www.error + " " + www.text;
				www.Dispose ();
				callback.Invoke (response);
				yield break;
			}

			www.Dispose ();
			response.error = false;
			callback.Invoke (response);
		}

		private IEnumerator RequestEnumerator<T>(RestRequest request, ResponseDelegate<T> callback)
		{
			WWW www;

			if (request.method == Method.POST)
			{
				var headers = request.postParameters.headers;
				foreach (var header in request.headers)
				{
					headers [header.Key] = header.Value;
				}

				if (request.data != null) {
					www = new WWW(BaseUrl + request.ToString(), request.data, headers);
				}
				else
				{
					www = new WWW (BaseUrl + request.ToString (), request.postParameters.data, headers);
				}
			}
			else
			{
				www = new WWW (BaseUrl + request.ToString (), null, request.headers);
			}
				
			// Создание задачи для отмены запроса по таймауту
			yield return StartCoroutine (CheckTimeout (www));

			var response = new RestResponse<T> ();

			if (timedOut.Remove (www))
			{
				response.error = true;
				response.errorMessage = "timeout";
				callback.Invoke (response);
				yield break;
			}

			if (!string.IsNullOrEmpty (www.error))
			{
				// Ошибка при выполнении запроса
				response.error = true;
				response.errorMessage = www.error + " " + www.text;
				www.Dispose ();
				callback.Invoke (response);
				yield break;
			}
			else
			{
				response.error = false;
				try
				{
					// A reply that does not parse as T sets error with the parser's message and
					// leaves data at default(T).
					response.data = JsonMapper.ToObject<T>(www.text);
				}
				catch (System.Exception e)
				{
					response.error = true;
					response.errorMessage = e.Message;
				}
				// Logs the raw reply, including replies that failed to map.
				print (www.text);
				www.Dispose ();
				callback.Invoke (response);
			}
		}

		/// <summary>
		/// Polls once per frame; with timeout 2 and a start at time 10, a handle still pending
		/// after time 12 is marked and disposed.
		/// </summary>
		IEnumerator CheckTimeout(WWW www)
		{
			float requestTime = Time.time;
			while (!www.isDone)
			{
				if ((this.timeout > 0) && (Time.time - requestTime > timeout))
				{
					timedOut.Add (www);
					www.Dispose ();
					break;
				}

				yield return null;
			}

			// Waits one more frame before the caller resumes.
			yield return null;
		}
	}
}

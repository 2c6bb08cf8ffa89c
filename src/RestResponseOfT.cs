/*
 * data stays default(T) whenever error is true.
 */
namespace UnityRest
{
	public class RestResponse<T> : RestResponse
	{
		public T data;
	}
}

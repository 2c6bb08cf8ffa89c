/*
 * HTTP verb for a request; only POST sends a form or body.
 */
namespace UnityRest
{
	public enum Method
	{
		GET,
		POST
	}
}

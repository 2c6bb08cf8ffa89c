namespace UnityRest
{
	/// <summary>
	/// Error is true on timeout, transport failure or a reply that does not map to T; errorMessage is then set.
	/// </summary>
	public class RestResponse
	{
		public bool error;
		public string errorMessage;
	}
}

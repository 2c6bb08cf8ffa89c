namespace UnityRest
{
	/// <summary>
	/// Error is true on timeout or transport failure; errorMessage is then set.
	/// </summary>
	public class RestResponse
	{
		public bool error;
		public string errorMessage;
	}
}

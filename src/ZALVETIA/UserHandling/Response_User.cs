using ZALVETIA.Essentials;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// Response custumized for the UserHandlingImplementation
	/// </summary>
	public class Response_User : Response
	{
		/// <summary>
		/// Set by the implementation only on success; read by the context after the await.
		/// </summary>
		public User User { get; set; }
	}
}

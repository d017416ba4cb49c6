namespace ZALVETIA.Essentials
{
	/// <summary>
	/// A response that also carries the bytes a read produced.
	/// </summary>
	public class Response_Data : Response
	{
		public byte[] Data { get; set; }
	}
}

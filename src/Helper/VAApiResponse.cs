/*
 * Gives the JSON shape of the VA remediation API reply: an envelope holding either data or an
 * error. Property names are lowercase so they match the JSON fields under default System.Text.Json
 * naming.
 */
using System.Text.Json.Serialization;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
	public class VAApiResponse
	{
		public VAResponse data { get; set; }

		public VAError error { get; set; }
	}
	public class VAError
	{
		/// <summary>
		/// JsonIgnore conditions only affect writing; on reading, a missing field just leaves the
		/// property null or 0.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public string code { get; set; }

		public string message { get; set; }
	}
	public class VAResponse
	{
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public string messageId { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public ResponseData message { get; set; }
	}
	public class ResponseData
	{
		/// <summary>
		/// WhenWritingDefault drops channel and scriptId from written JSON when they are 0.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public int channel { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public string userId { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public string displayName { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public int scriptId { get; set; }
	}
}

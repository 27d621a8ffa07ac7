/*
 * Body of a mail request: sender, subject and text, serialized under the keys from, subject and
 * text.
 */
using Newtonsoft.Json;
using RestSharp;

namespace DDFAPIClient.jsonModels
{
	public class Mail
	{
		[JsonProperty("from")]
		public string From { get; set; }

		[JsonProperty("subject")]
		public string Subject { get; set; }

		[JsonProperty("text")]
		public string Text { get; set; }

		public Mail(string from, string subject, string text)
		{
			From = from;
			Subject = subject;
			Text = text;
		}
	}
}

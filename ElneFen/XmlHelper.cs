using System.Web;

namespace ElneFen
{
	public sealed class XmlHelper
	{
		/// <summary>
		/// Remove control char '&' and "\r\n"
		/// </summary>
		/// <param name="Value"></param>
		/// <returns></returns>
		public static string CleanAttribute(string Value)
		{
			// Ampersands are hidden behind a marker before HTML encoding so the encoder cannot
			// escape them a second time, then restored as a single entity. Line breaks become
			// literal backslash sequences.
			return HttpUtility.HtmlEncode(Value.Replace("&", "[+espe+]")).Replace("[+espe+]", "&amp;").Replace("\r\n", "\\r\\n");
		}
	}
}

/*
 * Escapes text for XML attribute values using HttpUtility.HtmlEncode.
 */
using System;
using System.Web;

namespace SqlConditionBuilder
{
    public sealed class XmlHelper
    {
        static public string CleanAttribute(string Value)
        {
            // Null input throws here; ampersands still end as &amp;.
            Value = Value.Replace("&", "[+espe+]");
            return HttpUtility.HtmlEncode(Value).Replace("[+espe+]", "&amp;");
        }
    }
}

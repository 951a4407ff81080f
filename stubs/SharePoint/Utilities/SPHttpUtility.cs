// Stand-in for SharePoint: SPHttpUtility's encoders, done by System.Web.HttpUtility.
namespace Microsoft.SharePoint.Utilities
{
    using System.IO;
    using System.Web;

    /// <summary>Encoders for HTML, script and URLs.</summary>
    public static class SPHttpUtility
    {
        /// <summary>Encodes text for HTML.</summary>
        public static string HtmlEncode(string keyOrValueToEncode)
        {
            return HttpUtility.HtmlEncode(keyOrValueToEncode);
        }

        /// <summary>Encodes text for the inside of a JavaScript string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            return scriptLiteralToEncode == null ? null : HttpUtility.JavaScriptStringEncode(scriptLiteralToEncode);
        }

        /// <summary>Writes text encoded as a URL query string key or value.</summary>
        public static void UrlKeyValueEncode(string keyOrValueToEncode, TextWriter output)
        {
            output.Write(HttpUtility.UrlEncode(keyOrValueToEncode));
        }
    }
}

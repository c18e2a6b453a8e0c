using System;

namespace Jaldevo.App.Helpers
{
    /// <summary>One request to the back-end server with its answer, for the server information window.</summary>
    public class CommunicatorLog
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public DateTime Created { get; set; }
        /// <summary>Milliseconds until the answer came.</summary>
        public long ResponseTime { get; set; }
        public byte[] Request { get; set; }
        public byte[] Response { get; set; }
        /// <summary>The failure, or null when the server answered with success.</summary>
        public string Error { get; set; }
    }

    public static class TextHelpers
    {
        public static bool NotBlank(this string text) => !string.IsNullOrWhiteSpace(text);

        public static bool IsNull(this object value) => value == null;
    }
}

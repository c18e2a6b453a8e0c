using System;
using Newtonsoft.Json.Linq;

public partial class RequestParser
{
    /// <summary>
    /// Keeps the texts and the parsed request. The request is valid when it parsed and carries a
    /// token; Mail is the step that its method names (case ignored), Unknown when it names none.
    /// </summary>
    private RequestParser(string rawText, string cleanText, JObject json)
    {
        this.rawText = rawText;
        this.cleanText = cleanText;
        this.json = json;
        isValid = json != null && !string.IsNullOrEmpty((string)json[TokenKey]);
        mail = json != null && Enum.TryParse((string)json[MethodKey], true, out AuthStep step) ? step : AuthStep.Unknown;
    }
}

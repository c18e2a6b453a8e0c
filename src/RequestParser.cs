/*
 * Tells whether a text is a request carrying a JSON payload and, if so, parses that payload. Parse
 * keeps the original text, removes the pattern matches, URL-unescapes and trims the rest, then
 * parses the result as a JSON object.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

public partial class RequestParser
{
    private const string TokenKey = "token";

    private const string MethodKey = "method";

    private const string SendMailMethod = "SendMail";

    private readonly string rawText;

    private readonly string cleanText;

    private readonly JObject json;

    private readonly AuthStep mail;

    private readonly bool isValid;

    public string RawText
    {
        get { return rawText; }
    }

    public string CleanText
    {
        get { return cleanText; }
    }

    public JObject Json
    {
        get { return json; }
    }

    public AuthStep Mail
    {
        get { return mail; }
    }

    public bool IsValid
    {
        get { return isValid; }
    }

    public static RequestParser Parse(string text)
    {
        // The prefix test runs on a trimmed copy, so leading spaces are allowed, but the later
        // steps work on the untrimmed text.
        if (string.IsNullOrEmpty(text) || !text.Trim().StartsWith(StringResourceLoader.GetString(25086), StringComparison.OrdinalIgnoreCase))
        {
            // Text without the prefix gets an empty cleaned text and no JSON.
            return new RequestParser(text, string.Empty, null);
        }
        string cleaned = Regex.Replace(text, StringResourceLoader.GetString(25071), string.Empty, RegexOptions.IgnoreCase);
        try
        {
            JObject jobject = JObject.Parse(Uri.UnescapeDataString(cleaned).Trim());
            return new RequestParser(text, cleaned, jobject);
        }
        catch
        {
            return new RequestParser(text, cleaned, null);
        }
    }
}

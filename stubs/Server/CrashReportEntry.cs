using System;
using System.Collections.Generic;

namespace LanvaNo.StubServer
{
    /// <summary>A crash report as the server received it.</summary>
    public sealed record CrashReportEntry(int Id, DateTime Received, string UserMailAddress, string UserDescription, string Content, IReadOnlyDictionary<string, byte[]> Attachments);
}

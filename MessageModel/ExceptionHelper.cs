using System;
using System.Diagnostics;

/// <summary>
/// Reports exceptions that the program gets past.
/// </summary>
public static class ExceptionHelper
{
    /// <summary>Writes a warning to the trace: where it happened, what was being done, and the exception.</summary>
    public static void Warning(Exception exception, string message, string source)
    {
        Trace.TraceWarning("{0}: {1}: {2}", source, message, exception);
    }
}

using System;

namespace Jaldevo.App.Tools
{
    public partial class Logger
    {
        /// <summary>Writes an error that the caller got past to the trace.</summary>
        public void LogException(Exception exception) => LogError(exception.Message, exception);

        public static void WriteException(Exception exception) => Instance.LogException(exception);
    }
}

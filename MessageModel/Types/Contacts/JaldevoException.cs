using System;

/// <summary>A failure of the program's own rules, whose message is meant for the user.</summary>
public class JaldevoException : Exception
{
    public JaldevoException(string message)
        : base(message)
    {
    }

    /// <summary>The message with what it is about (a file's path, a name).</summary>
    public JaldevoException(string message, string detail)
        : base(string.IsNullOrEmpty(detail) ? message : message + " " + detail)
    {
    }
}

public static class JaldevoExceptionExtensions
{
    /// <summary>The message to show for an exception: the innermost one's, where one task wraps another.</summary>
    public static string GetMessage(this Exception exception)
    {
        var inner = exception is AggregateException aggregate ? aggregate.GetBaseException() : exception;
        return inner.Message;
    }
}

/// <summary>Whether the signed-in user's data may be reached: not before sign-in.</summary>
public static class DataAccessibilityChecker
{
    public static bool HasData() => MessageCore.User.Current != null;
}

/// <summary>The session of the signed-in user.</summary>
public static partial class UserSession
{
    /// <summary>The signed-in user, or null before sign-in.</summary>
    public static MessageCore.User GetCurrentUser() => MessageCore.User.Current;
}

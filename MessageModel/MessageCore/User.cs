namespace MessageCore
{
    /// <summary>
    /// The user signed in to this program; Current is set when a session opens.
    /// </summary>
    public partial class User
    {
        public User(string userLoginId)
        {
            UserLoginID = userLoginId;
        }

        /// <summary>The signed-in user, or null before sign-in.</summary>
        public static User Current { get; set; }

        /// <summary>The id the user signed in with.</summary>
        public string UserLoginID { get; }
    }
}

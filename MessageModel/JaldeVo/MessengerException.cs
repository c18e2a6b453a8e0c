using System;

namespace JaldeVo
{
    /// <summary>
    /// Thrown when a request needs a signed-in session and there is none.
    /// </summary>
    public class MessengerException : Exception
    {
        public MessengerException()
            : base("There is no signed-in session.")
        {
        }
    }
}

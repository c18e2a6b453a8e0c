using System;

namespace LanvaNo.ViewModel
{
    /// <summary>A value the user gave that the program refuses; its message tells the user why.</summary>
    public class InputInvalidException : Exception
    {
        public InputInvalidException(string message) : base(message) { }
    }
}

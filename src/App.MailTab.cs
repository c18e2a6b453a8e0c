using System;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>The time the mail search's date shortcuts count back from.</summary>
        public static DateTime ServerNow => DateTime.Now;
    }
}

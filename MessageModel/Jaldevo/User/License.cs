using System;

namespace Jaldevo.App.User
{
    /// <summary>The user's licence as the server issued it: from when and until when it holds.</summary>
    public partial class License
    {
        public DateTime Issued { get; set; }

        public DateTime Expires { get; set; }
    }
}

namespace MessageCore
{
    public partial class User
    {
        /// <summary>The user's licence as the server issued it.</summary>
        public Jaldevo.App.User.License LicenseInfo { get; set; } = new Jaldevo.App.User.License();
    }
}

namespace Jaldevo.App.User
{
    public partial class License
    {
        /// <summary>True for a licence whose pages show high-resolution pictures; the server says so.</summary>
        public bool IsHighResType { get; set; }
    }
}

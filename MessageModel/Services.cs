// Model-side services that the composition root (MessageLauncher.ViewModelFactory) names; each
// gets its members as the part of the program that uses it joins the build.

namespace LanvaNo.Types.Mail.Underlying
{
    public class FavoritesBox { }
}

namespace LanvaNo.Types.Remote
{
    public class RemoteConnectionConfigManager { }
}

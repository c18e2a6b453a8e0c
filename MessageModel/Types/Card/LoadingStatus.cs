using System.ComponentModel;
using System.Reflection;

namespace LanvaNo.Types
{
    /// <summary>Where the loading of a list (the user's cards…) stands.</summary>
    public enum LoadingStatus
    {
        [Description("Not loaded")]
        None,
        [Description("Loading")]
        Loading,
        [Description("Loaded")]
        Loaded,
        [Description("Loading failed")]
        Failed,
    }

    public static class LoadingStatusExtensions
    {
        /// <summary>The status's description, or its name when it has none.</summary>
        public static string GetDescription(this LoadingStatus status)
        {
            var field = typeof(LoadingStatus).GetField(status.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? status.ToString();
        }
    }
}

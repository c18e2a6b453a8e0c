using LanvaNo.Types.Option;

namespace LanvaNo.Controls.Option
{
    public static class LayoutOptionExtensions
    {
        /// <summary>Shows the given layout in the picker.</summary>
        public static void BindObject(this LayoutOptionControl control, LayoutOption layoutOption) => control.LayoutOption = layoutOption;
    }
}

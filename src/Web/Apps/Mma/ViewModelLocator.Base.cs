// The locator's own members, until the vessels area's part of it (src/VesselPageSupport.cs,
// which holds them too) is merged in; then this file goes.

/// <summary>The view models that the page handlers reach.</summary>
public partial class ViewModelLocator
{
    public static ViewModelLocator Instance { get; } = new ViewModelLocator();

    public LanvaNo.ViewModel.Area.AreaManagerVM AreaManagerVM { get; } = new LanvaNo.ViewModel.Area.AreaManagerVM();
}

namespace LanvaNo.ViewModel
{
    /// <summary>The view models that the program made, for the page handlers (mail analysis's part).</summary>
    public partial class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; } = new ViewModelLocator();

        public Mma.MmaManagerVM MmaVM { get; set; }

        public Area.AreaManagerVM AreaManagerVM { get; set; }
    }
}

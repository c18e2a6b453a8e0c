/// <summary>The view models that the page handlers reach: the mail analysis.</summary>
partial class ViewModelLocator
{
    public LanvaNo.ViewModel.Mma.MmaManagerVM MmaVM => LanvaNo.ViewModel.Mma.ViewModelSource.GetMasterViewModel<LanvaNo.ViewModel.Mma.MmaManagerVM>();
}

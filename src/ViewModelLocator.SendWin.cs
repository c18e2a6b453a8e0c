using LanvaNo.ViewModel.Contacts;
using MessageLauncher;

/// <summary>The address book's view model, as the address editor reaches it.</summary>
public partial class ViewModelLocator
{
    public AddressBookVM ContactVM => ViewModelFactory.GetInstance().AddressBookVM;
}

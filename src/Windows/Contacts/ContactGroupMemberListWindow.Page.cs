using LanvaNo.Types.Contacts;
using System.Windows;

namespace LanvaNo.Windows.Contacts;

/// <summary>The group member window's construction: the group it shows and the handler of its page's requests.</summary>
public partial class ContactGroupMemberListWindow
{
    private const string modeParam = "mode";
    private const string groupIdParam = "groupId";
    private const string groupNameParam = "groupName";

    private readonly AddressBookHandler addressBookHandler = new AddressBookHandler(MessageLauncher.ViewModelFactory.GetInstance().AddressBookVM);
    private readonly ContactGroup contactGroup;

    public ContactGroupMemberListWindow(ContactGroup contactGroup, Window owner)
    {
        this.contactGroup = contactGroup;
        Owner = owner;
    }
}

using LanvaNo.Types.Contacts;
using System.Windows;

namespace LanvaNo.Windows.Contacts;

/// <summary>The contact edit window's construction: the page's parameters and the handler of its requests.</summary>
public partial class AddressBookEditWindow
{
    private readonly AddressBookHandler addressBookHandler = new AddressBookHandler(MessageLauncher.ViewModelFactory.GetInstance().AddressBookVM);
    private readonly Contact initialContact;
    private readonly string modeParam;
    private readonly string contactIdParam;
    private readonly string groupIdParam;

    /// <summary>Edits the contact, or adds one (id 0) into the group when one is given.</summary>
    public AddressBookEditWindow(int contactId, int? groupId, Window owner)
    {
        ContactId = contactId;
        Owner = owner;
        modeParam = contactId == 0 ? "add" : "edit";
        contactIdParam = contactId.ToString();
        groupIdParam = groupId?.ToString() ?? string.Empty;
        Closed += (s, e) => IsClosed = true;
    }

    public bool IsClosed { get; private set; }

    private bool IsModal { get; set; }

    public new bool? ShowDialog()
    {
        IsModal = true;
        try
        {
            return base.ShowDialog();
        }
        finally
        {
            IsModal = false;
        }
    }
}

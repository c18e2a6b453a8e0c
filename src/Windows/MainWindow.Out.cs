using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using DF = System.Windows.Forms;
using Jaldevo.App.Windows;
using LanvaNo.Controls.Contact;
using LanvaNo.Model;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows;

/// <summary>
/// Out of the build: members of the main window that nothing calls and that stand on what no file
/// holds (a contact control with a record filter, a project control base, the portal's URL scheme
/// with secret keys and project links) or on what .NET no longer has (Windows Forms' MenuItem);
/// and .NewCards' UpdateNotice, which nothing calls (the notices are read once, on load).
/// </summary>
public partial class MainWindow : BaseWindow
{
    /// <summary>
    /// Each project tab's ViewModel is found by reflection on the content's base type. Its
    /// ProjectId is overwritten with a freshly awaited value. The first match is selected and the
    /// method returns true. If no tab matches, it returns false.
    /// </summary>
    public async Task<bool> SelectProjectItem(int projectId)
    {
        foreach (TabItem item in TcMain.Items)
        {
            if (item.Content == null) continue;

            var contentType = item.Content.GetType();
            if (!contentType.Name.EndsWith("Control")) continue;
            if (contentType.BaseType == null) continue;
            if (!typeof(IControl).IsAssignableFrom(contentType.BaseType)) continue;

            var propertyInfo = contentType.BaseType.GetProperty("ViewModel");
            if (propertyInfo == null) continue;

            if (!typeof(INotifyPropertyChanged).IsAssignableFrom(propertyInfo.PropertyType)) continue;

            var obj = (INotifyPropertyChanged)propertyInfo.GetValue(item.Content);
            if (obj is not ProjectBaseVM viewModel) continue;

            viewModel.ProjectId = await viewModel.GetProjectId();
            if (viewModel.ProjectId != projectId) continue;

            TcMain.SelectedItem = item;
            return true;
        }

        return false;
    }

    public async Task ProcessUrlSchemeAsync(RequestParser request)
    {
        // Only requests with the portal scheme and a valid secret key are handled. All others are
        // ignored without any effect.
        if (request.Scheme != PortalVM.UrlScheme) return;

        if (await viewModel.TryCheckSecretKey(request))
        {
            // A ContactId that is not a number stops processing. In debug builds it also trips the
            // assertion.
            if (!int.TryParse(request.Parameters[nameof(ContactModel.ContactId)], out int contactId))
            {
                Debug.Assert(false);
                return;
            }
            // A tab that already shows this contact is selected and reused, without reloading it.
            for (int i = 0; i < TcMain.Items.Count; i++)
            {
                var itemChild = TabHelper.GetTabChild(TcMain.Items[i]);
                if (itemChild.Content != null
                    && itemChild.Content is ContactControl contactControl
                    && contactControl.viewModel.DataManager.Filter.ContactId == contactId)
                {
                    TcMain.SelectedItem = TcMain.Items[i];
                    return;
                }
            }
            // Otherwise the main contact tab is filtered to the contact and its records are
            // reloaded.
            TcMain.SelectedItem = TiContact;
            if (TiContact.Content is ContactControl contactTabControl)
            {
                contactTabControl.viewModel.DataManager.Filter.ContactId = contactId;
                await contactTabControl.viewModel.DataManager.LoadRecords();
            }
        }
    }

    public async Task LinkProject(string linkCode)
    {
        await Dispatcher.InvokeAsync(async () =>
        {
            await viewModel.LinkProject(linkCode);
        });
    }
    /// <summary>
    /// 트레이 메뉴 항목 생성
    /// </summary>
    /// <param name="text"></param>
    /// <param name="clickEventHandler"></param>
    /// <returns></returns>
    internal static DF.MenuItem CreateMenuItem(string text, EventHandler clickEventHandler)
    {
        var menuItem = new DF.MenuItem();
        menuItem.Text = text;
        menuItem.Click += clickEventHandler;
        return menuItem;
    }

    private void UpdateNotice()
    {
        NoticeManager.UpdateNoticeAsync();
    }
}

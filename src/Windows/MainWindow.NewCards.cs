/*
 * Lets the MMA controls open cards: one method shows the shared tonnage management window and adds
 * a vessel from a tonnage card once the window is ready, and the event handler turns the card
 * behind a clicked mail into a fresh copy, then sends it and opens it over the window that raised
 * the event.
 */
using Ical.Net.CalendarComponents;
using Microsoft.Win32;
using Jaldevo.App.Bindings;
using Jaldevo.App.Core;
using Jaldevo.App.ViewModel;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using Jaldevo.Seal.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Controls.Mail;
using LanvaNo.Controls.Mma;
using LanvaNo.ViewModel;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region MMA related

        public async Task CreateVesselFromCard(WindowPosition windowPosition, TonnageItem cardItem)
        {
            // One shared manager instance is reused, so the position is set before it is shown or
            // brought forward.
            var manager = JaldevoTonnageManagementWindow.GetInstance();
            manager.ViewingPosition = windowPosition;
            if (!manager.IsVisible)
            {
                manager.Show();
            }
            else
            {
                manager.Activate();
            }
            // Polls every 100 ms with no timeout, so the vessel is added only after initialization
            // ends and the method waits as long as Initializing stays true.
            while (manager.Initializing)
            { 
                await Task.Delay(100);
            }
            manager.AddNewVesselFromCard(cardItem);
        }

        private void MmaControl_NewCardButtonClicked(object sender,
            (ICardItem CardItem, CardMailInfo MailInfo) e)
        {
            UserControl userControl = sender as UserControl;
            // If the sender is not a UserControl, the card opens over this main window.
            Window window = userControl is null ? this : Window.GetWindow(userControl);

            ICardItem card; 
            // The item is deep-cloned so that resetting fields below leaves the mail's card
            // untouched, and any other card type is ignored.
            if (e.CardItem is TonnageItem tonnage)
            {
                card = tonnage.DeepClone();
            }
            else if (e.CardItem is CargoItem cargo)
            {
                card = cargo.DeepClone();
            }
            else if (e.CardItem is TcItem tc)
            {
                card = tc.DeepClone();
            }
            else
            {
                return;
            }

            // 카드 관리 등을 위해 재활용된 카드는 기본 정보만 남기고 모두 제거한다.
            card.Id = default;
            card.RegistrationDateTime = default;
            card.WebCardHistory = new PortCallHistory(e.CardItem.WebCardHistory.ContactInfo)
            {
                ResourceCode = e.CardItem.WebCardHistory.ResourceCode
            };

            // RegistrationDateTime was just reset to its default of null, so DateTime.Now is
            // always the value passed here.
            card.Send(card.RegistrationDateTime ?? DateTime.Now, true);
            card.View(window);
        }


        #endregion MMA related


    }
}

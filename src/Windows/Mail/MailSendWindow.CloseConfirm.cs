using System.Threading.Tasks;
using System.Windows.Controls;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Windows.Vessel;

namespace LanvaNo.Windows.Mail
{
    public partial class MailSendWindow : BaseWindow
    {
        /// <summary>
        /// 창을 닫기 전 확인 절차를 수행한다.
        /// </summary>
        private async Task CloseWindowAsync()
        {
            try
            {
                // A draft save still running is awaited first, so closing never races it and the
                // later prompt sees the finished state. Before any save there is none to wait for,
                // and a save that failed was handled by its own caller.
                await Task.WhenAny(saveDraftTask ?? Task.CompletedTask);
                await PendingWorkWaiter.WaitAsync(this);

                // The keep-draft prompt only appears when this check passes; otherwise the window
                // closes directly.
                if (await CloseConditionChecker.CheckAsync(this))
                {
                    // A dismissed dialog returns null, which is treated as the same answer as
                    // resource 18978, so the window stays open.
                    var result = MessageDialog.Show(StringResourceLoader.GetString(19072), this, MessageDialogType.Question, StringResourceLoader.GetString(18995), Orientation.Horizontal)
                        ?? StringResourceLoader.GetString(18978);

                    if (OrdinalStringMatcher.AreEqual(result, StringResourceLoader.GetString(18682)))
                    {
                        // If saving fails, the window is brought back to the front and left open
                        // rather than closing with the draft lost.
                        if (!await DraftCloseSaver.SaveAsync(this))
                        {
                            WindowRaiser.Run(this);
                            return;
                        }
                    }
                    else if (OrdinalStringMatcher.AreEqual(result, StringResourceLoader.GetString(18978)))
                    {
                        WindowRaiser.Run(this);
                        return;
                    }
                }

                BaseWindowCloser.Run(this);
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so a later close
                // request is not blocked.
                isCloseConfirming = false;

                // Close state is reset only while the window is still open.
                if (!isClosed)
                {
                    CloseStateResetter.Reset(this);
                }
            }
        }

        /// <summary>
        /// 임시 저장
        /// </summary>
        private async Task SaveDraftAsync()
        {
            await MailRequestFactory.Create(ConstantProvider.GetValue(38));
            await DraftStorer.StoreAsync(this);
        }

        /// <summary>
        /// 선택한 선박으로 톤니지 카드를 만든다.
        /// </summary>
        private void CreateTonnageFromVessel(VesselListWindow vesselListWindow)
        {
            Jaldevo.Types.Vessel vessel = VesselListReader.GetSelectedVessel(vesselListWindow);

            TonnageItem tonnage = TonnageCardFactory.Create();
            TonnageIdWriter.Write(tonnage, new int?(VesselIdReader.Read(vessel)));
            TonnageNumberWriter.Write(tonnage, new int?(VesselNumberReader.Read(vessel)));
            TonnageValueWriter.Write(tonnage, (int)ValueConverter.ToNumber(VesselValueReader.Read(vessel)));
            TonnageTextWriter.Write(tonnage, VesselTextReader.Read(vessel));

            // The card is added only when the factory returns an item; a null result adds nothing.
            ICardItem cardItem = EditedCardFactory.Create(tonnage, this);

            if (cardItem != null)
            {
                CardItemAdder.Add(viewModel, cardItem);
            }
        }
    }
}

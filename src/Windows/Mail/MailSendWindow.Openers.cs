/*
 * Builds the mail-compose window for replies, forwards, and new mail started from business cards,
 * contacts, a contact group, a mailto link or a .neml file, and wires up that window's controls.
 * Every opener asks the first online account for a view-model factory, has it create a MailSendVM,
 * fills it from the source data, and hands it to LoadFromViewModel. The reply and forward openers
 * also resolve the account that owns the source message. The constructor connects the view model's
 * HTML callback and change events, then sets the initial Bcc, Cc and priority state. The handlers
 * share the viewModel field with the auto-save timer and task, the draft-save task and the save
 * cancellation source. They cover choosing the sender, sending, attaching files, saving a draft by
 * hand while auto-save is paused, and moving focus from the subject to the body with Enter.
 */
using DevExpress.Xpf.Editors;
using Ical.Net.DataTypes;
using Microsoft.Win32;
using Jaldevo.App.Data;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// メール送信画面
    /// </summary>
    public partial class MailSendWindow : BaseWindow
    {
        #region MailSendWindowの読み込み

        /// <summary>
        /// メールの返信画面として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="messageVM">返信する対象のメールメッセージ</param>
        /// <param name="replyAll">全員に返信</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static async Task<MailSendWindow> LoadAsReply(List<MailAccountVM> onlineAccountVMList, 
            MessageBaseVM messageVM, bool replyAll, Window owner)
        {
            // The owner account is matched through the message's OwnerUserId. It is null when no
            // online account matches, or when the message is not one of the four types
            // GetMessageOwnerAccountVM handles, and that null is passed to the factory unchanged.
            var accountVM = GetMessageOwnerAccountVM(onlineAccountVMList, messageVM);

            // ビューモデルの生成
            var viewModel = await GetFactory(onlineAccountVMList).CreateMailSendVMAsReply(onlineAccountVMList, accountVM, messageVM, replyAll);
            
            // The view model is fully built before it is passed on, so any state the window reads
            // from it is already set.
            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// 名刺の交換情報からメールの返信画面として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="messageVM">返信する対象のメッセージ情報</param>
        /// <param name="contactInfo">名刺交換情報</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static async Task<MailSendWindow> LoadAsReplyToCardContact(List<MailAccountVM> onlineAccountVMList,
            MessageBaseVM messageVM, CardContactInfo contactInfo, Window owner)
        {
            // The message here only selects the owner account; the reply content is built from
            // contactInfo alone.
            var accountVM = GetMessageOwnerAccountVM(onlineAccountVMList, messageVM);

            // ビューモデルの生成
            var viewModel = await GetFactory(onlineAccountVMList).CreateMailSendVMAsReplyToCardContact(onlineAccountVMList, accountVM, contactInfo);

            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// メールの転送画面として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="messageVM">転送する対象のメールメッセージ</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static async Task<MailSendWindow> LoadAsForward(List<MailAccountVM> onlineAccountVMList,
            MessageBaseVM messageVM, Window owner)
        {
            // Follows the same sequence as LoadAsReply: resolve the owner, await the factory, then
            // build the window.
            var accountVM = GetMessageOwnerAccountVM(onlineAccountVMList, messageVM);

            // ビューモデルの生成
            var viewModel = await GetFactory(onlineAccountVMList).CreateMailSendVMAsForward(onlineAccountVMList, accountVM, messageVM);

            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// 名刺情報から新規メールの作成として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="cardItems">名刺情報</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static MailSendWindow LoadWithCards(List<MailAccountVM> onlineAccountVMList,
            List<ICardItem> cardItems, Window owner)
        {
            // ビューモデルの生成
            var viewModel = GetFactory(onlineAccountVMList).CreateMailSendVM(onlineAccountVMList, null);

            // データから編集情報を更新
            viewModel.LoadAsCard(cardItems);

            // The factory is given null for the account, so no owner account is chosen at this
            // point; the cards are loaded into the view model before it reaches LoadFromViewModel.
            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// 連絡先から新規メールの作成として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="contacts">宛先にする連絡先</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static MailSendWindow LoadWithContacts(List<MailAccountVM> onlineAccountVMList, List<Contact> contacts, Window owner)
        {
            // ビューモデルの生成
            var viewModel = GetFactory(onlineAccountVMList).CreateMailSendVM(onlineAccountVMList, null);
            // Each Contact is turned into a mail address with ToMailAddress. An empty list yields
            // an empty address list, and a null list throws inside Select.
            viewModel.LoadAsContact(contacts.Select(c => c.ToMailAddress()).ToList());

            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// 連絡先グループから新規メールの作成として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="contactGroup">宛先にする連絡先グループ</param>
        /// <param name="contacts">宛先にする連絡先</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static MailSendWindow LoadWithContactGroup(List<MailAccountVM> onlineAccountVMList, ContactGroup contactGroup, List<Contact> contacts, Window owner)
        {
            // ビューモデルの生成
            var viewModel = GetFactory(onlineAccountVMList).CreateMailSendVM(onlineAccountVMList, null);
            viewModel.LoadAsContact(contacts.Select(c => c.ToMailAddress()).ToList());

            // The window has to exist first, because the group is added through its mleTo control
            // rather than through the view model.
            var window = LoadFromViewModel(viewModel, owner);
            // The group goes into the To editor on top of the individual contacts already loaded
            // into the view model.
            window.mleTo.AddContactGroup(contactGroup);

            return window;
        }

        /// <summary>
        /// メールリンクをもとに生成
        /// </summary>
        public static MailSendWindow LoadAsMailToLink(List<MailAccountVM> onlineAccountVMList, string mailToLink, Window owner)
        {
            // ビューモデルの生成
            var viewModel = GetFactory(onlineAccountVMList).CreateMailSendVM(onlineAccountVMList, null);
            // The link text is passed to the view model unparsed; reading it is left entirely to
            // LoadAsMailToLink.
            viewModel.LoadAsMailToLink(mailToLink);

            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// メール(.neml)ファイルからメールの作成として生成
        /// </summary>
        /// <param name="onlineAccountVMList">オンラインアカウントのViewModelのリスト</param>
        /// <param name="neml">.nemlのデータ</param>
        /// <param name="owner">オーナーウィンドウ</param>
        public static MailSendWindow LoadAsNeml(List<MailAccountVM> onlineAccountVMList, NemlData neml,  Window owner)
        {
            // ビューモデルの生成
            var viewModel = GetFactory(onlineAccountVMList).CreateMailSendVM(onlineAccountVMList, null);
            // The view model is filled from the .neml data before the window is created from it.
            viewModel.LoadFromNeml(neml);

            return LoadFromViewModel(viewModel, owner);
        }

        /// <summary>
        /// メッセージの担当アカウントの編集用ビューモデルを取得する
        /// </summary>
        private static MailAccountVM? GetMessageOwnerAccountVM(List<MailAccountVM> onlineAccountVMList, MessageBaseVM? messageVM)
        {
            // メールメッセージの場合
            if (messageVM is MailMessageVM mailMessage)
            {
                // FirstOrDefault returns only the first account whose UserId equals the owner id;
                // any later duplicates are ignored.
                return onlineAccountVMList.FirstOrDefault(a => a.UserId == mailMessage.OwnerUserId);
            }

            // 案件関連メッセージの場合
            if (messageVM is ProjectMessageVM projectMessage)
            {
                return onlineAccountVMList.FirstOrDefault(a => a.UserId == projectMessage.OwnerUserId);
            }

            // 所属回覧メッセージの場合
            if (messageVM is CirculationMessageVM circulationMessage)
            {
                return onlineAccountVMList.FirstOrDefault(a => a.UserId == circulationMessage.OwnerUserId);
            }

            // 所属回覧下書きメッセージの場合
            if (messageVM is CirculationDraftMessageVM circulationDraftMessage)
            {
                return onlineAccountVMList.FirstOrDefault(a => a.UserId == circulationDraftMessage.OwnerUserId);
            }

            // A null message, or any other message type, produces null.
            return null;
        }

        /// <summary>
        /// ViewModelのファクトリを取得する
        /// </summary>
        private static IViewModelFactory GetFactory(List<MailAccountVM> onlineAccountVMList)
        {
            // First throws InvalidOperationException on an empty list, so every opener needs at
            // least one online account. The factory always comes from the first account, whichever
            // account owns the message.
            var originAccount = onlineAccountVMList.First();

            return originAccount.GetEntityFactory();
        }
        /// <summary>
        /// Private constructor that binds a prepared view model to a new window and sets the
        /// initial layout from that view model's state.
        /// </summary>
        private MailSendWindow(MailSendVM vm, Window owner)
        {
            // This must run first so that named controls such as sbHighPriority, dpCc and the Bcc
            // area exist before the code below touches them.
            InitializeComponent();

            // 初期化処理
            {
                // ViewModelの設定
                {
                    // ViewModelを設定
                    this.viewModel = vm;

                    // フォームの取得方法の設定
                    this.viewModel.GetHtml = this.ViewModel_GetHtml;

                    // WebViewの通知対応
                    this.viewModel.CardContentUpdated += this.ViewModel_CardContentUpdated;
                    // These subscriptions are added here and nothing in this file removes them, so
                    // the view model keeps a reference to the window through the handlers.
                    this.viewModel.SignatureChanged += this.ViewModel_SignatureChanged;

                    // 推奨文字列指定の通知対応
                    this.viewModel.UseRecommendMessageChanged += this.ViewModel_UseRecommendMessageChanged;

                    // 画面にViewModelを設定
                    this.DataContext = this.viewModel;
                }

                // オーナーウィンドウを設定
                WindowHelper.SetOwner(Window.GetWindow(owner), this);

                // Bccに宛先があれば表示する
                if (this.viewModel.BccList.Any())
                {
                    // The toggle is called only when BccList already has entries, so a prefilled
                    // Bcc is shown as soon as the window opens.
                    this.ToggleBccVisibility();
                }

                // 重要度のボタンの見た目を調整する
                this.sbHighPriority.IsChecked = this.viewModel.ImportanceType == ImportanceType.High;

                // ccが非表示なら
                if (!this.viewModel.CcIsVisible)
                {
                    // ccを非表示にして
                    this.dpCc.Visibility = Visibility.Collapsed;

                    // メニューの更新を行う
                    this.CollapsedMenu();
                }

                // 画面の表示を初期化する
                this.InitializeControls();

                // 画面のサイズを保持
                this.PreviousSize = new Size(this.ActualWidth, this.ActualHeight);
            }
        }

        #endregion
        #region ViewModelのイベントハンドラ

        /// <summary>
        /// ViewModelにフォームを通知する
        /// </summary>
        private async Task<string> ViewModel_GetHtml()
        {
            // フォームからHTMLを取得し、文字列で返す
            return await this.GetHtml();
        }
        #endregion
        #region メール編集画面のイベントハンドラ

        /// <summary>
        /// 送信元アカウントの表示文字列を、画面固有の表示文字列にする
        /// </summary>
        private void CbeFrom_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // 編集されるアイテムは更新する
            e.DisplayText = this.viewModel.FromEmailAddress ?? e.DisplayText;
            // Setting Handled makes the editor use this text. When FromEmailAddress is null, the
            // editor's own text is kept.
            e.Handled = true;
        }

        /// <summary>
        /// 選択された送信元アカウント情報を保持する
        /// </summary>
        private async void CbeFrom_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // 空アイテム
            if (e.NewValue == null)
            {
                // 未選択になったことを通知する
                this.viewModel.FromEmailAddress = null;
                // Clearing the sender also clears both signature positions and disables
                // signatures, so the previous account's signature does not remain.
                this.viewModel.SignatureBeforeMessage = null;
                this.viewModel.SignatureAfterMessage = null;
                this.viewModel.SignatureIsEnabled = false;
            }
            // 編集している場合
            else if (e.NewValue.GetType().Name.Equals(FromEmailAddress.EditItemName))
            {
                // 編集してからフォーカスされると実行されてしまい、FromComboBoxがnullの状態になっているので、nullならそのまま返す
                if (this.CbeFrom == null)
                {
                    // Returning here skips both the edit dialog and the close sequence.
                    return;
                }

                // 直前に選択されていたアドレスを選択済みに戻す
                this.CbeFrom.EditValue = e.OldValue;

                // 送信元アカウントを編集し、結果を待つ
                if (!await this.EditFromEmailAccountAsync())
                {
                    // 処理を中断し、メッセージを破棄する
                    this.viewModel.IsCanceledWithApplicationPreview = true;

                    // 処理が完了した時点でウィンドウを閉じなければならない
                    this.SaveAsyncCancellationTokenSource.Cancel();
                    // The save cancellation source is cancelled before Close, so a pending draft
                    // save sees the cancellation as the window closes.
                    this.Close();

                    // 保存を試行せずに抜ける
                    return;
                }
            }
            // 更新されるアカウント情報が選択された場合
            else
            {
                // 認証も含めて処理する
                if (e.NewValue is MailSenderViewItem item)
                {
                    // 認証処理
                    this.viewModel.FromEmailAddress = item.EmailAddress;
                    // The address is stored in the view model before SelectFromEmailAddress runs,
                    // so that call already sees the new sender.
                    this.SelectFromEmailAddress(item);
                }
            }
        }

        /// <summary>
        /// 送信元の選択肢を表示する
        /// </summary>
        private void SbFromOption_Click(object sender, RoutedEventArgs e) => this.ShowFromList(this.viewModel).Forget();

        /// <summary>
        /// メールを送信する
        /// </summary>
        private async void SbSend_Click(object sender, RoutedEventArgs e)
        {
            // 送信前の通知
            if (!this.BeforeSend() || !await this.IsValidSendMailData())
            {
                // Because of short-circuiting, IsValidSendMailData is awaited only if BeforeSend
                // returns true, and IsSending stays unset when either check fails.
                return;
            }

            // 送信中フラグを立てる
            this.viewModel.IsSending = true;

            // 送信を試行
            await this.SendAsync();
        }

        /// <summary>
        /// 添付ファイルを追加する
        /// </summary>
        private void SbAttachment_Click(object sender, RoutedEventArgs e) => this.AddAttachment();

        /// <summary>
        /// 添付ファイルを追加する
        /// </summary>
        private void AddAttachment()
        {
            // Multiselect lets one dialog add several files at once through FileNames.
            var dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                // ShowDialog returns a nullable bool; only true adds files, so cancelling or
                // closing the dialog changes nothing.
                this.viewModel.AddAttachments(dialog.FileNames.ToList());
            }
        }

        /// <summary>
        /// 下書きを保存する
        /// </summary>
        private async void SbSave_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped first so that no new auto-save starts while the manual save
            // waits for the current one.
            try
            {
                // 自動保存用のタイマーを停止する
                this.autoSaveTimer.Stop();

                // 処理が実行されているときはタスクを忘れる
                while (!this.autoSaveTask.IsCompleted)
                {
                    // The catch sits outside the loop, so the first 700 ms timeout ends the wait
                    // and the manual save goes ahead even if auto-save is still running.
                    await this.autoSaveTask.TimeoutAsync(700, StringResourceLoader.GetString(22995));
                }
            }
            catch (TimeoutException exception)
            {
            }

            // The task is kept in the saveDraftTask field rather than a local, which makes it
            // visible to other members of the class.
            this.saveDraftTask = this.viewModel.SaveDraftMailAsync(this.SaveAsyncCancellationTokenSource.Token);

            // タスクの破棄で失敗する。
            while (!this.saveDraftTask.IsFaulted && !this.saveDraftTask.IsCompleted)
            {
                try
                {
                    // Here the catch sits inside the loop, so each 500 ms timeout just repeats the
                    // wait; the loop ends only once the save task has finished or faulted.
                    await this.saveDraftTask.TimeoutAsync(500, StringResourceLoader.GetString(22995));
                }
                catch (TimeoutException)
                {
                }
            }

            // 失敗する場合があるのでその場合はReasultを取得しない
            if (this.saveDraftTask.IsFaulted)
            {
            }
            else if (this.saveDraftTask.IsCompleted)
            {
                // Result is read only on the non-faulted branch, because reading it from a faulted
                // task would throw AggregateException.
                var result = this.saveDraftTask.Result;

                // A false result shows no message, so only a successful save is confirmed to the
                // user.
                if (result)
                {
                    // 保存完了メッセージを表示
                    MessageBox.Show("下書き保存が完了しました。");
                }
            }

            // 自動保存用のタイマーを再びセットして、保存処理の完了の通知を受け付けるようにする
            this.autoSaveTimer.Interval = new TimeSpan(0, 1, 0);
            // The interval is reset to one minute (hours 0, minutes 1, seconds 0) and the timer
            // restarts, whether the manual save succeeded, failed or faulted.
            this.autoSaveTimer.Start();
        }

        #region ショートカット

        /// <summary>
        /// タイトルのEnterで本文にフォーカス
        /// </summary>
        private async void TeSubject_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter is handled, and e.Handled is not set, so every key, Enter included, still
            // reaches the subject box's other handlers.
            switch (e.Key)
            {
                // フォーカスを送る
                case System.Windows.Input.Key.Enter:
                    // Focus moves to the HTML body editor asynchronously; since this is an async
                    // void handler, the key event returns before the move finishes.
                    await this.VehHtmlEditor.ChangeFocusAsync();
                    break;
            }
        }

        #endregion

        #endregion
    }
}

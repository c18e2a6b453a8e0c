/*
 * Code-behind for a WPF options panel where the user sets a mail directory and several database
 * file paths and can start compaction of some databases. Key presses inside the button editors are
 * turned into focus moves through the shared static traversal requests, which wrap around at the
 * ends. Picking a new mail folder can, after confirmation, move each database path into that
 * folder while keeping its file name. The compaction handlers all pass a repository call to one
 * helper that asks CheckFolderExist first and keeps the clicked button disabled while the call
 * runs.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using LanvaNo.Properties;
using LanvaNo.Repository.Storage;
using LanvaNo.Types.Option;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace LanvaNo.Controls.Option
{
	public partial class StorageOptionControl : UserControl
	{
		#region コンストラクタ
		public StorageOptionControl()
		{
			this.InitializeComponent();
		}
		#endregion

		#region イベント
		private void ButtonEdit_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Setting Handled stops the editor from processing Tab, Enter, Up and Down itself, so
			// these keys only move focus. Every other key falls through to the editor unchanged.
			switch (e.Key)
			{
				case Key.Tab:
					e.Handled = true;
					// The modifiers are compared for equality, so Shift+Tab goes back, but Shift
					// with any other modifier added takes the forward branch.
					if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
					{
						StorageOptionControl.FocusPrevElement();
					}
					else
					{
						StorageOptionControl.FocusNextElement();
					}
					break;
				case Key.Enter:
					e.Handled = true;
					StorageOptionControl.FocusNextElement();
					break;
				case Key.Up:
					e.Handled = true;
					StorageOptionControl.FocusPrevElement();
					break;
				case Key.Down:
					e.Handled = true;
					StorageOptionControl.FocusNextElement();
					break;
				default:
					break;
			}
		}

		private void BtnSelectMailFolder_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new()
			{
				Description = LanvaNo.Properties.Resources.BACKUPSTORAGE_PATH,
				SelectedPath = this.beMailDirectory.Text,
			};

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// If the user declines, the database paths stay as they are, but the mail
				// directory below is still updated.
				if (MessageBoxHelper.ShowConfirmation(Window.GetWindow(this), LanvaNo.Properties.Resources.CONFIRM_CHANGE_DATABASE_PATH))
				{
					// Each editor keeps its file name and gets the new folder; for example
					// "D:\old\project.ndb" with folder "E:\mail" becomes "E:\mail\project.ndb".
					StorageOptionControl.UpdateButtonEditText(this.beProjectDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beCirculationDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beContactDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beCardDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beVesselDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beMmaDatabase, dialog.SelectedPath);
					StorageOptionControl.UpdateButtonEditText(this.beScheduleDatabase, dialog.SelectedPath);
				}
				this.beMailDirectory.Text = dialog.SelectedPath;
			}
		}

		private void BtnSelectProjectDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_PROJECT, this.beProjectDatabase);
		}

		private void BtnSelectCirculationDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_CIRCULATION, this.beCirculationDatabase);
		}

		private void BtnSelectContactDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_ADDRESSBOOK, this.beContactDatabase);
		}

		private void BtnSelectCardDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_CARD, this.beCardDatabase);
		}

		private void BtnSelectVesselDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_VESSEL, this.beVesselDatabase);
		}

		private void BtnSelectMmaDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_MMA, this.beMmaDatabase);
		}

		private void BtnSelectScheduleDatabase_Click(object sender, RoutedEventArgs e)
		{
			this.ChangeNdbPath(LanvaNo.Properties.Resources.NDB_SCHEDULE, this.beScheduleDatabase);
		}

		private void ChangeNdbPath(string titleItem, ButtonEdit editor)
		{
			// The dialog title is the three resource strings joined in order, and the dialog
			// starts from the editor's current text. A null result leaves the editor unchanged.
			string path = PathSelectDialog.ShowOpenDocumentPathDialog(LanvaNo.Properties.Resources.DATABASE_PATH + titleItem + LanvaNo.Properties.Resources.SELECT_TITLE, editor.Text, Window.GetWindow(this));

			if (path != null)
			{
				editor.Text = path;
			}
		}

		private async void BtnCompactionProjectButton_Click(object sender, RoutedEventArgs e)
		{
			// A new StorageRepository is created for each click, and its Compact task is awaited
			// inside the helper rather than started here.
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.Project));
		}

		private async void BtnCompactionCirculationButton_Click(object sender, RoutedEventArgs e)
		{
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.Circulation));
		}

		private async void BtnCompactionAddressBookButton_Click(object sender, RoutedEventArgs e)
		{
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.AddressBook));
		}

		private async void BtnCompactionCardManagerButton_Click(object sender, RoutedEventArgs e)
		{
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.Card));
		}

		private async void BtnCompactionVesselButton_Click(object sender, RoutedEventArgs e)
		{
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.Vessel));
		}

		private async void BtnCompactionMmaButton_Click(object sender, RoutedEventArgs e)
		{
			await TryCompaction(sender as SimpleButton, () => (new StorageRepository()).Compact(NdbType.Mma));
		}

		// async void で投げた関数から例外が外で補足できるように、Task を返すようにする。
		private async Task TryCompaction(SimpleButton button, Func<Task> compactionAction)
		{
			// Compaction runs only when CheckFolderExist, given the compaction confirmation text,
			// returns true; otherwise the button is left as it was.
			if (this.CheckFolderExist(LanvaNo.Properties.Resources.CONFIRM_COMPACTION))
			{
				button.IsEnabled = false;
				// The finally block re-enables the button even when compaction throws. The
				// exception then passes up to the async void click handler.
				try
				{
					await compactionAction();
				}
				finally
				{
					button.IsEnabled = true;
				}
			}
		}
		#endregion

		#region プロパティ
		/// <summary>
		/// 次の要素へフォーカスを移動します
		/// </summary>
		private static readonly TraversalRequest nextDirection = new(FocusNavigationDirection.Next) { Wrapped = true };
		/// <summary>
		/// 前の要素へフォーカスを移動します
		/// </summary>
		private static readonly TraversalRequest prevDirection = new(FocusNavigationDirection.Previous) { Wrapped = true };
		#endregion

		#region メソッド
		/// <summary>
		/// 次の要素へフォーカスを移動します
		/// </summary>
		internal static void FocusNextElement()
		{
			// If nothing has keyboard focus, or the focused element is not a UIElement, no focus
			// move takes place.
			if (Keyboard.FocusedElement is UIElement element)
			{
				element.MoveFocus(nextDirection);
			}
		}

		/// <summary>
		/// 前の要素へフォーカスを移動します
		/// </summary>
		internal static void FocusPrevElement()
		{
			if (Keyboard.FocusedElement is UIElement element)
			{
				element.MoveFocus(prevDirection);
			}
		}

		internal static void UpdateButtonEditText(ButtonEdit editor, string directory)
		{
			// Only the last segment of the current text is kept. If the text is empty,
			// Path.Combine with an empty file name returns just the directory.
			editor.Text = Path.Combine(directory, Path.GetFileName(editor.Text));
		}
		#endregion
	}
}

using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Controls
{
	/// <summary>
	/// CardItemListEdit.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class CardItemListEdit : UserControl
	{

		/// <summary>
		/// 초기화
		/// </summary>
		public CardItemListEdit()
		{
			InitializeComponent();
		}

		#region Dependency Property

		/// <summary>
		/// Defaults to null until the host assigns a mail card.
		/// </summary>
		public static readonly DependencyProperty MailCardProperty =
			DependencyProperty.Register("MailCard", typeof(MailCard), typeof(CardItemListEdit), new PropertyMetadata(null));
		public MailCard MailCard
		{
			get { return (MailCard)GetValue(MailCardProperty); }
			set { SetValue(MailCardProperty, value); }
		}


		/// <summary>
		/// Registered without metadata, so the default is null.
		/// </summary>
		public static readonly DependencyProperty SelectedCardProperty =
			DependencyProperty.Register("SelectedCard", typeof(ICardItem), typeof(CardItemListEdit));
		public ICardItem SelectedCard
		{
			get { return (ICardItem)GetValue(SelectedCardProperty); }
			set { SetValue(SelectedCardProperty, value); }
		}

		#endregion

		/// <summary>
		/// 더블클릭 이벤트
		/// </summary>
		public event EventHandler<ICardItem> ItemDoubleClicked;

		/// <summary>
		/// 수정버튼 클릭 이벤트
		/// </summary>
		public event EventHandler<ICardItem> EditButtonClicked;

		/// <summary>
		/// 삭제버튼 클릭 이벤트
		/// </summary>
		public event EventHandler<ICardItem> DeleteButtonClicked;

		/// <summary>
		/// Tonnage 생성 버튼 클릭 이벤트
		/// </summary>
		public event EventHandler CreateTonnageButtonClicked;

		/// <summary>
		/// Cargo 생성 버튼 클릭 이벤트
		/// </summary>
		public event EventHandler CreateCargoButtonClicked;

		/// <summary>
		/// TC 생성 버튼 클릭 이벤트
		/// </summary>
		public event EventHandler CreateTcButtonClicked;

		/// <summary>
		/// Fix Card 파일 가져오기 버튼 클릭 이벤트
		/// </summary>
		public event EventHandler ImportCardButtonClicked;

		/// <summary>
		/// 선박 대장 파일 가져오기 버튼 클릭 이벤트
		/// </summary>
		public event EventHandler ImportVesselButtonClicked;

		/// <summary>
		/// 스크롤 이벤트 처리
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SvScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A negative Delta means the wheel was rolled toward the user. Each notch scrolls
			// exactly two lines, whatever its size. A Delta of zero scrolls up.
			if (e.Delta < 0)
			{
				this.svScrollViewer.LineDown();
				this.svScrollViewer.LineDown();
			}
			else
			{
				this.svScrollViewer.LineUp();
				this.svScrollViewer.LineUp();
			}

			// Marking the event handled keeps the grid inside from taking the wheel itself, so
			// only the outer viewer scrolls.
			e.Handled = true;
		}

		/// <summary>
		/// 수정 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbEditCard_Click(object sender, RoutedEventArgs e)
		{
			// Walks up the logical parents from the clicked button to the nearest DropDownButton
			// and closes its popup before the host reacts. If none is found, the walk ends at a
			// null Parent and the event is still raised.
			var element = sender as FrameworkElement;
			while (element != null)
			{
				if (element is DevExpress.Xpf.Core.DropDownButton button)
				{
					button.IsPopupOpen = false;
					break;
				}

				element = element.Parent as FrameworkElement;
			}
			// The card passed is SelectedCard, not necessarily the card whose menu was clicked,
			// and it may be null.
			this.EditButtonClicked?.Invoke(sender, this.SelectedCard);
		}

		/// <summary>
		/// 삭제 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbRemoveCard_Click(object sender, RoutedEventArgs e)
		{
			// Same parent walk as in edit: the card's popup is closed before the host handles the
			// delete.
			var element = sender as FrameworkElement;
			while (element != null)
			{
				if (element is DevExpress.Xpf.Core.DropDownButton button)
				{
					button.IsPopupOpen = false;
					break;
				}

				element = element.Parent as FrameworkElement;
			}
			// Like edit, this reports SelectedCard, which may be null.
			this.DeleteButtonClicked?.Invoke(sender, this.SelectedCard);
		}

		/// <summary>
		/// 기본적인 간단한 정보 보기를 위한 마우스 왼쪽 버튼 눌림 이벤트 처리
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Fires only when the press count is exactly 2; a third rapid press gives 3 and raises
			// nothing.
			if (e.ClickCount == 2)
			{
				this.ItemDoubleClicked?.Invoke(sender, this.SelectedCard);
			}
		}

		/// <summary>
		/// Tonnage 생성 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbCreateTonnage_Click(object sender, RoutedEventArgs e)
		{
			// Closes the Add popup first so it does not stay open over whatever the host shows in
			// response.
			this.ddbAdd.IsPopupOpen = false;
			this.CreateTonnageButtonClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// Cargo 생성 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbCreateCargo_Click(object sender, RoutedEventArgs e)
		{
			this.ddbAdd.IsPopupOpen = false;
			this.CreateCargoButtonClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// TC 생성 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbCreateTC_Click(object sender, RoutedEventArgs e)
		{
			this.ddbAdd.IsPopupOpen = false;
			this.CreateTcButtonClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// Fix Card 파일 가져오기 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbImportCard_Click(object sender, RoutedEventArgs e)
		{
			this.ddbAdd.IsPopupOpen = false;
			this.ImportCardButtonClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// 선박 대장 파일 가져오기 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender">이벤트 발생자</param>
		/// <param name="e">이벤트 처리기</param>
		private void SbImportVessel_Click(object sender, RoutedEventArgs e)
		{
			this.ddbAdd.IsPopupOpen = false;
			this.ImportVesselButtonClicked?.Invoke(sender, e);
		}
	}
}

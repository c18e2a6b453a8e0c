using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// Searches the projects: a project is found by its name or remark, or by the subject or
    /// sender of one of its mails; comments are found by their text.
    /// </summary>
    public class ProjectSearchVM : ViewModelBase
    {
        private readonly ProjectVM projectVM;
        private bool isSearch;

        public ProjectSearchVM(ProjectVM projectVM)
        {
            this.projectVM = projectVM;
        }

        public bool IsSearch { get => isSearch; private set => SetProperty(ref isSearch, value); }

        public ObservableCollection<ProjectItemVM> SearchResultList { get; } = new ObservableCollection<ProjectItemVM>();

        public ObservableCollection<ProjectMessageVM> SearchMailList { get; } = new ObservableCollection<ProjectMessageVM>();

        public ObservableCollection<ProjectCommentVM> SearchCommentList { get; } = new ObservableCollection<ProjectCommentVM>();

        public event EventHandler SearchCommentsChanged;

        public void RaiseSearchCommentsChanged() => SearchCommentsChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Searches for the keyword (ignoring case); an empty keyword ends the search.</summary>
        public async Task SearchAsync(string keyword)
        {
            SearchResultList.Clear();
            SearchMailList.Clear();
            SearchCommentList.Clear();
            IsSearch = !string.IsNullOrWhiteSpace(keyword);
            if (!IsSearch)
                return;
            bool Matches(string text) => text?.IndexOf(keyword.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            foreach (var item in projectVM.ProjectItemVMs.ToList())
            {
                var mails = item.MessageList.Where(m => Matches(m.Model.Subject) || Matches(m.Model.Sender)).ToList();
                foreach (var mail in mails)
                    SearchMailList.Add(mail);
                if (Matches(item.Name) || Matches(item.Item.Remark) || mails.Any())
                    SearchResultList.Add(item);
                if (item.Item.Sharing == Types.Project.SharingStatus.Invited || ProjectVM.CurrentUserId == null)
                    continue;
                await item.LoadCommentsAsync();
                foreach (var comment in item.CommentList.SelectMany(c => new[] { c }.Concat(c.Replies)).Where(c => Matches(c.Comment.PlainText)))
                    SearchCommentList.Add(comment);
            }
            RaiseSearchCommentsChanged();
        }
    }
}

using LanvaNo.Types.Project;
using System;
using System.Collections.Generic;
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

        /// <summary>The projects searched.</summary>
        public ProjectVM ProjectVM => projectVM;

        public bool IsSearch { get => isSearch; private set => SetProperty(ref isSearch, value); }

        public ObservableCollection<ProjectItemVM> SearchResultList { get; } = new ObservableCollection<ProjectItemVM>();

        public ObservableCollection<ProjectMessageVM> SearchMailList { get; } = new ObservableCollection<ProjectMessageVM>();

        public ObservableCollection<ProjectCommentVM> SearchCommentList { get; } = new ObservableCollection<ProjectCommentVM>();

        public event EventHandler SearchCommentsChanged;

        public void RaiseSearchCommentsChanged() => SearchCommentsChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Searches for the keyword (ignoring case) everywhere; an empty keyword ends the search.</summary>
        public Task SearchAsync(string keyword) =>
            SearchAsync(Enum.GetValues<ProjectFilterType>().Select(t => new ProjectFilter { FilterType = t, Keyword = keyword }));

        /// <summary>
        /// Searches for each filter's keyword (ignoring case) where the filter says: a project is
        /// found when one of its filters matches; filters without a keyword end the search.
        /// </summary>
        public async Task SearchAsync(IEnumerable<ProjectFilter> filters)
        {
            SearchResultList.Clear();
            SearchMailList.Clear();
            SearchCommentList.Clear();
            var terms = filters.Where(f => !string.IsNullOrWhiteSpace(f.Keyword)).ToList();
            IsSearch = terms.Any();
            if (!IsSearch)
                return;
            bool Matches(ProjectFilterType type, string text) =>
                terms.Any(f => f.FilterType == type && text?.IndexOf(f.Keyword.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var item in projectVM.ProjectItemVMs.ToList())
            {
                var mails = item.MessageList.Where(m => Matches(ProjectFilterType.MailSubject, m.Model.Subject) || Matches(ProjectFilterType.MailSender, m.Model.Sender)).ToList();
                foreach (var mail in mails)
                    SearchMailList.Add(mail);
                if (Matches(ProjectFilterType.ProjectName, item.Name) || Matches(ProjectFilterType.Remark, item.Item.Remark) || mails.Any())
                    SearchResultList.Add(item);
                if (!terms.Any(f => f.FilterType == ProjectFilterType.Comment) || item.Item.Sharing == SharingStatus.Invited || ProjectVM.CurrentUserId == null)
                    continue;
                await item.LoadCommentsAsync();
                foreach (var comment in item.CommentList.SelectMany(c => c.WithReplies).Where(c => Matches(ProjectFilterType.Comment, c.Comment.PlainText)))
                    SearchCommentList.Add(comment);
            }
            RaiseSearchCommentsChanged();
        }
    }
}

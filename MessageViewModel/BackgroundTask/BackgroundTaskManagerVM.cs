using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.BackgroundTask
{
    /// <summary>
    /// The program's background tasks, with their progress, for the task manager window and the
    /// status bar. The factory makes the one instance; Instance is that instance.
    /// </summary>
    public class BackgroundTaskManagerVM : ViewModelBase
    {
        private int runningCount;

        public BackgroundTaskManagerVM(IViewModelFactory factory)
        {
            Instance = this;
        }

        public static BackgroundTaskManagerVM Instance { get; private set; }

        public ObservableCollection<IBackgroundTaskVM> BackgroundTasks { get; } = new ObservableCollection<IBackgroundTaskVM>();

        /// <summary>True while a task runs.</summary>
        public bool IsBusy => runningCount > 0;

        public bool IsEmpty => BackgroundTasks.Count == 0;

        public bool HasNoTask => IsEmpty;

        /// <summary>True when every listed task has ended well.</summary>
        public bool IsAllCompleted => BackgroundTasks.All(task => task.Status == BackgroundTaskStatus.Success);

        /// <summary>Lists the tasks and runs them one after the other; a failed task does not stop the next.</summary>
        public async Task Run(List<IBackgroundTaskVM> tasks)
        {
            foreach (var task in tasks)
                BackgroundTasks.Add(task);
            runningCount++;
            RaisePropertyChanged(nameof(IsBusy));
            try
            {
                foreach (var task in tasks)
                    await task.RunAsync();
            }
            finally
            {
                runningCount--;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>Drops the tasks that ended, well or not, from the list.</summary>
        public void ClearCanceledTasks()
        {
            foreach (var task in BackgroundTasks.Where(task => task.Status != BackgroundTaskStatus.Waiting && task.Status != BackgroundTaskStatus.Running).ToList())
                BackgroundTasks.Remove(task);
        }
    }

    public enum BackgroundTaskStatus
    {
        Waiting,
        Running,
        Success,
        Fail,
        Canceled
    }

    /// <summary>A task of the task manager: what it does, how far it is, and how it ended.</summary>
    public interface IBackgroundTaskVM
    {
        string Name { get; }
        BackgroundTaskStatus Status { get; }
        int Progress { get; }
        bool IsChecked { get; }
        string ResultMessage { get; }
        Exception Exception { get; }
        Task RunAsync();
        void ShowEmailException();
    }

    /// <summary>
    /// A background task that runs the given work, which reports its progress in per cent. A
    /// failure is kept for the user to see (ShowException, which the app fills).
    /// </summary>
    public class BackgroundTaskVM : ViewModelBase, IBackgroundTaskVM
    {
        private readonly Func<IProgress<int>, Task<string>> work;
        private BackgroundTaskStatus status;
        private int progress;
        private string resultMessage;

        public BackgroundTaskVM(string name, Func<IProgress<int>, Task<string>> work)
        {
            Name = name;
            this.work = work;
        }

        public static Action<Exception> ShowException { get; set; }

        public string Name { get; }
        public BackgroundTaskStatus Status { get => status; private set => SetProperty(ref status, value); }
        public int Progress { get => progress; private set => SetProperty(ref progress, value); }
        public bool IsChecked { get; set; }
        public string ResultMessage { get => resultMessage; private set => SetProperty(ref resultMessage, value); }
        public Exception Exception { get; private set; }

        public async Task RunAsync()
        {
            Status = BackgroundTaskStatus.Running;
            try
            {
                ResultMessage = await work(new Progress<int>(value => Progress = value));
                Progress = 100;
                Status = BackgroundTaskStatus.Success;
            }
            catch (OperationCanceledException)
            {
                Status = BackgroundTaskStatus.Canceled;
            }
            catch (Exception ex)
            {
                Exception = ex;
                ResultMessage = ex.Message;
                Status = BackgroundTaskStatus.Fail;
            }
        }

        public void ShowEmailException() => ShowException?.Invoke(Exception);
    }
}

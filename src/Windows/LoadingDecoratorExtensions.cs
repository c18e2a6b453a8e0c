using DevExpress.Xpf.Core;
using LanvaNo.Windows;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Data
{
    /// <summary>A window's save run under its loading decorator (the signature window's Save and Apply).</summary>
    public static class LoadingDecoratorExtensions
    {
        public static Task DoSaveAsync(this LoadingDecorator loadingDecorator, Func<Task> save) => loadingDecorator.ShowWaiting(save);
    }
}

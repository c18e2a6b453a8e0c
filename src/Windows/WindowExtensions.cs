using DevExpress.Xpf.Core;
using Jaldevo.App.Data;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvaNo.Windows
{
    /// <summary>
    /// 윈도우 확장 클래스입니다.
    /// </summary>
    public static class WindowExtensions
    {
        #region 윈도우 크기 저장 & 불러오기 메서드

        /// <summary>
        /// 윈도우의 폭과 높이를 로드합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="defaultSize">기본 사이즈</param>
        public static void LoadWindowSize(this Window window, Size defaultSize)
        {
            // The window's full type name is the storage key, so every instance of the same window
            // class shares one saved size.
            Core.Windows.WindowExtensions.LoadWindowSize(window, defaultSize, window.GetType().FullName);
        }

        /// <summary>
        /// 윈도우의 폭과 높이를 저장합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        public static void SaveWindowSize(this Window window)
        {
            // The key must match the one used in LoadWindowSize, or the saved size will not be
            // found again.
            Core.Windows.WindowExtensions.SaveWindowSize(window, window.GetType().FullName);
        }

        #endregion

        #region 메시지 창 표시 메서드

        /// <summary>The window's place and size, to open another window over it.</summary>
        public static WindowPosition GetWindowPosition(this Window window, WindowStartupLocation location = WindowStartupLocation.CenterOwner)
            => window.ToWindowPosition(location);

        /// <summary>
        /// 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        public static void ShowMessageBox(this Window window, string keyMessage)
        {
            MessageDialog.Show(CoreApp.GetMessage(keyMessage), window);
        }

        /// <summary>
        /// 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static void ShowMessageBox(this Window window, string keyMessage, params object[] args)
        {
            MessageDialog.Show(CoreApp.GetMessage(keyMessage, args), window);
        }

        /// <summary>
        /// 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="result">메시지 처리 결과</param>
        public static void ShowMessageBox(this Window window, Result result)
        {
            // The result's message key and arguments are passed through to the formatted overload.
            window.ShowMessageBox(result.MessageKey, result.MessageArgs);
        }

        /// <summary>
        /// 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="exception">예외 객체</param>
        public static void ShowMessageBox(this Window window, Exception exception)
        {
            MessageDialog.Show(CoreApp.GetMessage(exception), window);
        }

        /// <summary>
        /// 사용자 정의 버튼으로 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="buttonContents">버튼 문자열</param>
        /// <param name="args">메시지 포맷 배열</param>
        /// <returns></returns>
        public static string ShowCustomMessageBox(this Window window, string keyMessage, string buttonContents, params object[] args)
        {
            // Returns the content of the button the user chose, taken from buttonContents.
            return MessageDialog.Show(CoreApp.GetMessage(keyMessage, args), window, buttonContents: buttonContents);
        }

        #endregion

        #region 질문 창 표시 메서드

        /// <summary>
        /// 질문 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <returns></returns>
        public static bool ShowAskBox(this Window window, string keyMessage)
        {
            // Returns the OK/Cancel answer as a bool.
            return MessageDialog.AskOkCancel(CoreApp.GetMessage(keyMessage), window);
        }

        /// <summary>
        /// 질문 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        /// <returns></returns>
        public static bool ShowAskBox(this Window window, string keyMessage, params object[] args)
        {
            return MessageDialog.AskOkCancel(CoreApp.GetMessage(keyMessage, args), window);
        }

        /// <summary>
        /// 사용자 정의 버튼으로 질문 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="buttonContents">버튼 문자열</param>
        /// <param name="buttonOrientation">버튼 방향</param>
        /// <param name="args">메시지 포맷 배열</param>
        /// <returns></returns>
        public static string ShowCustomAskBox(this Window window, string keyMessage, string buttonContents, Orientation buttonOrientation = Orientation.Horizontal, params object[] args)
        {
            // Unlike ShowAskBox, this returns the chosen button's content rather than a bool, and
            // it shows the Question dialog type.
            return MessageDialog.Show(CoreApp.GetMessage(keyMessage, args), window, MessageDialogType.Question, buttonContents, buttonOrientation);
        }

        #endregion

        #region 오류 창 표시 메서드

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        public static void ShowErrorBox(this Window window, string keyMessage)
        {
            MessageDialog.Show(CoreApp.GetMessage(keyMessage), window, MessageDialogType.Error);
        }

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static void ShowErrorBox(this Window window, string keyMessage, params object[] args)
        {
            MessageDialog.Show(CoreApp.GetMessage(keyMessage, args), window, MessageDialogType.Error);
        }

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="exception">예외 객체</param>
        public static void ShowErrorBox(this Window window, Exception exception)
        {
            MessageDialog.Show(CoreApp.GetMessage(exception), window, MessageDialogType.Error);
        }

        #endregion

        #region 이 메시지를 다시 표시하지 않기 기능 포함 창 표시 메서드

        /// <summary>
        /// 이 메시지를 다시 표시하지 않기 기능이 포함된 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static bool ShowDoNotShowAgainBox(this Window window, string keyMessage, params object[] args)
        {
            // Returns the bool reported by the ignore-next-time dialog.
            return MessageDialog.ShowIgnoreNextTime(CoreApp.GetMessage(keyMessage, args), window);
        }

        #endregion

        #region 표시 메서드

        /// <summary>
        /// 사용자 컨트롤에 해당하는 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        public static void ShowMessageBox(this UserControl control, string keyMessage)
        {
            // The UserControl overloads all show the dialog over the window found by GetWindow, so
            // the dialog is owned by that window.
            control.GetWindow().ShowMessageBox(keyMessage);
        }

        /// <summary>
        /// 사용자 컨트롤에 해당하는 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static void ShowMessageBox(this UserControl control, string keyMessage, params object[] args)
        {
            control.GetWindow().ShowMessageBox(keyMessage, args);
        }

        /// <summary>
        /// 사용자 컨트롤에 해당하는 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="result">메시지 처리 결과</param>
        public static void ShowMessageBox(this UserControl control, Result result)
        {
            control.GetWindow().ShowMessageBox(result);
        }

        /// <summary>
        /// 사용자 컨트롤에 해당하는 메시지 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="exception">예외 객체</param>
        public static void ShowMessageBox(this UserControl control, Exception exception)
        {
            control.GetWindow().ShowMessageBox(exception);
        }

        /// <summary>
        /// 사용자 컨트롤에 해당하는 질문 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <returns></returns>
        public static bool ShowAskBox(this UserControl control, string keyMessage)
        {
            return control.GetWindow().ShowAskBox(keyMessage);
        }

        /// <summary>
        /// 사용자 컨트롤에 해당하는 질문 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        /// <returns></returns>
        public static bool ShowAskBox(this UserControl control, string keyMessage, params object[] args)
        {
            return control.GetWindow().ShowAskBox(keyMessage, args);
        }

        /// <summary>
        /// 사용자 정의된 버튼 명칭으로 질문 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="buttonContents">버튼 문자열</param>
        /// <param name="buttonOrientation">버튼 방향</param>
        /// <param name="args">메시지 포맷 배열</param>
        /// <returns></returns>
        public static string ShowCustomAskBox(this UserControl control, string keyMessage, string buttonContents, Orientation buttonOrientation = Orientation.Horizontal, params object[] args)
        {
            return control.GetWindow().ShowCustomAskBox(keyMessage, buttonContents, buttonOrientation, args);
        }

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        public static void ShowErrorBox(this UserControl control, string keyMessage)
        {
            control.GetWindow().ShowErrorBox(keyMessage);
        }

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static void ShowErrorBox(this UserControl control, string keyMessage, params object[] args)
        {
            control.GetWindow().ShowErrorBox(keyMessage, args);
        }

        /// <summary>
        /// 오류 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="exception">예외 객체</param>
        public static void ShowErrorBox(this UserControl control, Exception exception)
        {
            control.GetWindow().ShowErrorBox(exception);
        }

        /// <summary>
        /// 이 메시지를 다시 표시하지 않기 기능이 포함된 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="keyMessage">메시지 리소스 키</param>
        /// <param name="args">메시지 포맷 배열</param>
        public static bool ShowDoNotShowAgainBox(this UserControl control, string keyMessage, params object[] args)
        {
            return control.GetWindow().ShowDoNotShowAgainBox(keyMessage, args);
        }

        /// <summary>
        /// 상세 오류 창을 표시합니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="detailList">상세 오류 목록</param>
        /// <param name="message">기본 오류 메시지용 키</param>
        public static void ShowErrorDetailBox(this UserControl control, List<(string Key, string Message)> detailList, string message)
        {
            control.GetWindow().ShowErrorDetailBox(detailList, message);
        }

        /// <summary>
        /// 상세 오류 창을 표시합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="detailList">상세 오류 목록</param>
        /// <param name="message">기본 오류 메시지용 키</param>
        public static void ShowErrorDetailBox(this Window window, List<(string Key, string Message)> detailList, string message)
        {
            // The detail list is passed through together with the base message, and the dialog is
            // shown with the Error type.
            MessageDialog.ShowErrorDetail(detailList, message, window, MessageDialogType.Error);
        }

        #endregion

        #region 기타 확장메서드

        /// <summary>
        /// 창을 활성화시켜 포그라운드로 전환합니다.
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="isForce">강제 활성화 여부를 전달합니다.</param>
        public static void ActivateAndForeground(this Window window, bool isForce = false)
        {
            // A minimized window is restored first, because activating it while minimized would
            // not bring it into view.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            var isActivated = false;
            if (!window.IsActive)
            {
                isActivated = window.Activate();
            }

            // The force path runs whenever Activate did not report success. That includes a window
            // that was already active, because isActivated then stays false. Both operands are
            // plain bools, so the non-short-circuit & gives the same result as &&.
            if (!isActivated & isForce)
            {
                try
                {
                    // Setting Topmost to true and then back to its saved value raises the window
                    // above the others without leaving it permanently topmost. Any exception here
                    // is swallowed, so a failed forced raise never reaches the caller.
                    var isTopmost = window.Topmost;
                    window.Topmost = true;
                    window.Topmost = isTopmost;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 로딩창을 표시한채 작업을 실행하고 작업이 끝나면 로딩창을 숨깁니다.
        /// </summary>
        /// <param name="loadingDecorator">로딩데코레이터</param>
        /// <param name="action">로딩할 작업</param>
        public static async Task ShowWaiting(this LoadingDecorator loadingDecorator, Func<Task> action)
        {
            // DecoratorState is a struct passed by ref. This lets BindLoadingVisibility write the
            // captured binding into this same local copy, which the finally block later reads.
            var state = new DecoratorState { loadingDecorator = loadingDecorator };
            // BindLoadingVisibility and UnbindLoadingVisibility must stay paired. The finally
            // block hides the splash and restores the binding even when the action throws.
            BindLoadingVisibility(ref state);
            try
            {
                await action();
            }
            finally
            {
                UnbindLoadingVisibility(ref state);
            }
        }

        /// <summary>
        /// 마우스 커서를 바꾼 채 작업을 실행하고 작업이 끝나면 커서를 되돌립니다.
        /// </summary>
        /// <param name="cursor">마우스 커서</param>
        /// <param name="action">로딩할 작업</param>
        public static async Task ShowCursor(this Cursor cursor, Func<Task> action)
        {
            // Mouse.OverrideCursor applies to the whole application, not just one window.
            Mouse.OverrideCursor = cursor;
            try
            {
                await action();
            }
            finally
            {
                // The cursor is reset to null rather than to its earlier value. A nested
                // ShowCursor call therefore clears the outer override when the inner one finishes.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 로딩창을 표시한채 작업을 실행하고 작업이 끝나면 로딩창을 숨깁니다.
        /// </summary>
        /// <param name="control">대상 사용자 컨트롤</param>
        /// <param name="action">로딩할 작업</param>
        /// <param name="windowLoadingDecorator">작업전 데코레이터</param>
        public static async Task ShowWaiting(this UserControl control, Func<Task> action, LoadingDecorator windowLoadingDecorator = null)
        {
            // Forwards to the Window overload, so the same loaded-window and decorator-fallback
            // rules apply to the control's window.
            await control.GetWindow().ShowWaiting(action, windowLoadingDecorator);
        }

        /// <summary>
        /// 로딩창을 표시한채 작업을 실행하고 작업이 끝나면 로딩창을 숨깁니다
        /// </summary>
        /// <param name="window">대상 윈도우</param>
        /// <param name="action">로딩할 작업</param>
        /// <param name="windowLoadingDecorator">작업전 데코레이터</param>
        public static async Task ShowWaiting(this Window window, Func<Task> action, LoadingDecorator windowLoadingDecorator = null)
        {
            var loadingDecorator = default(LoadingDecorator);
            // The decorator is only used for a loaded window, since its visual tree is not
            // available before then. For an unloaded window, even an explicitly passed
            // windowLoadingDecorator is ignored and the wait cursor is shown instead.
            if (window.IsLoaded)
            {
                loadingDecorator = windowLoadingDecorator;
                // An explicitly passed decorator takes priority over searching the window's visual
                // tree.
                if (loadingDecorator == null)
                {
                    loadingDecorator = FindLoadingDecorator(window);
                }
            }

            // If no decorator is found, the method falls back to the wait cursor, so some busy
            // indicator is always shown.
            if (loadingDecorator == null)
            {
                await Cursors.Wait.ShowCursor(action);
            }
            else
            {
                await loadingDecorator.ShowWaiting(action);
            }
        }

        /// <summary>
        /// 열려있는 윈도우 목록을 전달합니다.
        /// </summary>
        /// <returns>윈도우 목록</returns>
        public static List<Window> GetAllOpenedWindows()
        {
            // Only loaded windows are returned. Windows that have been created but not yet shown
            // are left out.
            return Application.Current.Windows.OfType<Window>().Where(x => x.IsLoaded).ToList();
        }

        /// <summary>
        /// 윈도우 상태 읽기
        /// </summary>
        /// <param name="store"></param>
        /// <param name="registryValue"></param>
        /// <returns></returns>
        internal static WindowState ReadWindowState(RegistryStore store, string registryValue)
        {
            // A saved Minimized state is turned into Normal, so a window never reopens minimized.
            // If the value is absent, Normal is used as the default.
            var state = (WindowState)store.GetRegValue(registryValue, (int)WindowState.Normal);
            if (state == WindowState.Minimized)
            {
                return WindowState.Normal;
            }
            return state;
        }

        /// <summary>
        /// 로딩데코레이터 스플래시 표시
        /// </summary>
        /// <param name="a"></param>
        internal static void BindLoadingVisibility(ref DecoratorState a)
        {
            // The existing binding is captured before IsSplashScreenShown is set locally, because
            // the local value replaces that binding. UnbindLoadingVisibility reattaches it
            // afterwards. If there was no binding, the property is simply left false.
            a.loadingDecoratorVisibleBinding = BindingOperations.GetBindingBase(a.loadingDecorator, LoadingDecorator.IsSplashScreenShownProperty);
            a.loadingDecorator.IsSplashScreenShown = true;
        }

        /// <summary>
        /// 로딩데코레이터 스플래시 숨김 및 바인딩 복원
        /// </summary>
        /// <param name="a"></param>
        internal static void UnbindLoadingVisibility(ref DecoratorState a)
        {
            // The splash is set to false before the binding is reattached, so a restored binding
            // can still override it with its own current value.
            a.loadingDecorator.IsSplashScreenShown = false;
            if (a.loadingDecoratorVisibleBinding != null)
            {
                BindingOperations.SetBinding(a.loadingDecorator, LoadingDecorator.IsSplashScreenShownProperty, a.loadingDecoratorVisibleBinding);
            }
        }

        /// <summary>
        /// 부모부터 로딩데코레이터 검색
        /// </summary>
        /// <param name="root">부모</param>
        /// <returns></returns>
        internal static LoadingDecorator FindLoadingDecorator(DependencyObject root)
        {
            // This is a depth-first search in child order that returns the first LoadingDecorator
            // it finds. If a window holds several, the outermost-first branch wins. It returns
            // null when none exists.
            var dependencyCount = VisualTreeHelper.GetChildrenCount(root);
            for (var count = 0; count < dependencyCount; count++)
            {
                var dependency = VisualTreeHelper.GetChild(root, count);
                if (dependency is LoadingDecorator loadingDecorator)
                {
                    return loadingDecorator;
                }

                // The search only descends into a child's subtree when that child is not itself a
                // LoadingDecorator.
                var result = FindLoadingDecorator(dependency);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// 로딩데코레이터와 원래 바인딩을 보관합니다.
        /// </summary>
        internal struct DecoratorState
        {
            /// <summary>
            /// Holds the binding that was on IsSplashScreenShown before the splash was forced on.
            /// It is null if there was none.
            /// </summary>
            public BindingBase loadingDecoratorVisibleBinding;
            public LoadingDecorator loadingDecorator;
        }
    }
}

// Stand-in for DevExpress WPF: wraps its content and, while IsSplashScreenShown is true, covers
// it with a busy overlay (an indeterminate progress bar and SplashScreenDataContext as text).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public enum LockMode { None, InputOnly, Full }

    public enum SplashScreenLocation { CenterContainer, CenterWindow }

    public class LoadingDecorator : ContentControl
    {
        public static readonly DependencyProperty IsSplashScreenShownProperty = DependencyProperty.Register(
            nameof(IsSplashScreenShown), typeof(bool), typeof(LoadingDecorator),
            new PropertyMetadata(false, (d, e) => ((LoadingDecorator)d).OnBusyChanged((bool)e.NewValue)));

        public static readonly DependencyProperty IsSplashLoadingIndicatorVisibleProperty = DependencyProperty.Register(
            nameof(IsSplashLoadingIndicatorVisible), typeof(bool), typeof(LoadingDecorator), new PropertyMetadata(true));

        public static readonly DependencyProperty SplashScreenDataContextProperty = DependencyProperty.Register(
            nameof(SplashScreenDataContext), typeof(object), typeof(LoadingDecorator));

        public static readonly DependencyProperty OwnerLockProperty = DependencyProperty.Register(
            nameof(OwnerLock), typeof(LockMode), typeof(LoadingDecorator), new PropertyMetadata(LockMode.InputOnly));

        public static readonly DependencyProperty SplashScreenLocationProperty = DependencyProperty.Register(
            nameof(SplashScreenLocation), typeof(SplashScreenLocation), typeof(LoadingDecorator));

        private static readonly ControlTemplate DecoratorTemplate = Templates.Parse<ControlTemplate>(
            @"<ControlTemplate TargetType='ContentControl'>
                <ControlTemplate.Resources><BooleanToVisibilityConverter x:Key='Visible'/></ControlTemplate.Resources>
                <Grid>
                  <ContentPresenter/>
                  <Border Background='#80FFFFFF' Visibility='{Binding IsSplashScreenShown, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}'>
                    <StackPanel HorizontalAlignment='Center' VerticalAlignment='Center'>
                      <ProgressBar IsIndeterminate='True' Width='120' Height='6'
                                   Visibility='{Binding IsSplashLoadingIndicatorVisible, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}'/>
                      <ContentPresenter Margin='0,6,0,0' HorizontalAlignment='Center'
                                        Content='{Binding SplashScreenDataContext, RelativeSource={RelativeSource TemplatedParent}}'/>
                    </StackPanel>
                  </Border>
                </Grid>
              </ControlTemplate>");

        private Window lockedWindow;

        public LoadingDecorator()
        {
            // The busy overlay is part of this control's own template and is drawn on the UI
            // thread, whereas DevExpress shows the LoadingDecorator splash screen from a separate
            // thread.
            Template = DecoratorTemplate;
        }

        /// <summary>Shows the loading indicator over the content.</summary>
        public void ShowLoadingIndicator() => IsSplashScreenShown = true;

        /// <summary>Shows the loading indicator while the action runs.</summary>
        public async System.Threading.Tasks.Task SetBusyWithAction(System.Func<System.Threading.Tasks.Task> action)
        {
            IsSplashScreenShown = true;
            try
            {
                await action();
            }
            finally
            {
                IsSplashScreenShown = false;
            }
        }

        public bool IsSplashScreenShown
        {
            get => (bool)GetValue(IsSplashScreenShownProperty);
            set => SetValue(IsSplashScreenShownProperty, value);
        }

        public bool IsSplashLoadingIndicatorVisible
        {
            get => (bool)GetValue(IsSplashLoadingIndicatorVisibleProperty);
            set => SetValue(IsSplashLoadingIndicatorVisibleProperty, value);
        }

        public object SplashScreenDataContext
        {
            get => GetValue(SplashScreenDataContextProperty);
            set => SetValue(SplashScreenDataContextProperty, value);
        }

        /// <summary>Full also disables the whole window while busy; otherwise only the content is covered.</summary>
        public LockMode OwnerLock
        {
            get => (LockMode)GetValue(OwnerLockProperty);
            set => SetValue(OwnerLockProperty, value);
        }

        /// <summary>Where the splash stands; the stand-in always centres it over the content.</summary>
        public SplashScreenLocation SplashScreenLocation
        {
            get => (SplashScreenLocation)GetValue(SplashScreenLocationProperty);
            set => SetValue(SplashScreenLocationProperty, value);
        }

        private void OnBusyChanged(bool busy)
        {
            if (busy && OwnerLock == LockMode.Full)
            {
                lockedWindow = Window.GetWindow(this);
                if (lockedWindow != null)
                    lockedWindow.IsEnabled = false;
            }
            else if (!busy && lockedWindow != null)
            {
                lockedWindow.IsEnabled = true;
                lockedWindow = null;
            }
        }
    }
}

// Stand-in for DevExpress WPF: a behavior that runs Command when the associated element raises
// the event named by EventName.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public class EventToCommand : Behavior
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(EventToCommand));

        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => ((EventToCommand)d).Resubscribe()));

        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register(
            nameof(PassEventArgsToCommand), typeof(bool), typeof(EventToCommand));

        private EventInfo subscribedEvent;
        private Delegate handler;
        private object subscribedTo;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public bool PassEventArgsToCommand
        {
            get => (bool)GetValue(PassEventArgsToCommandProperty);
            set => SetValue(PassEventArgsToCommandProperty, value);
        }

        protected override void OnAttached() => Resubscribe();

        protected override void OnDetaching() => Unsubscribe();

        private void Resubscribe()
        {
            Unsubscribe();
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
                return;
            subscribedEvent = AssociatedObject.GetType().GetEvent(EventName);
            if (subscribedEvent == null)
                throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}");
            var method = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            handler = Delegate.CreateDelegate(subscribedEvent.EventHandlerType, this, method);
            subscribedTo = AssociatedObject;
            subscribedEvent.AddEventHandler(subscribedTo, handler);
        }

        private void Unsubscribe()
        {
            if (subscribedEvent != null)
                subscribedEvent.RemoveEventHandler(subscribedTo, handler);
            subscribedEvent = null;
            handler = null;
            subscribedTo = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // With PassEventArgsToCommand off the command receives null, since this stub has no
            // CommandParameter, while DevExpress's EventToCommand passes its CommandParameter in
            // that case.
            object parameter = PassEventArgsToCommand ? e : null;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}

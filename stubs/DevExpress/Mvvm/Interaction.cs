// Stand-in for DevExpress WPF: behaviors attached to an element through Interaction.Behaviors.
using System.Collections.Specialized;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>Base of what Interaction.Behaviors holds; attached to the element that owns the collection.</summary>
    public abstract class Behavior : Freezable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            AssociatedObject = owner;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)System.Activator.CreateInstance(GetType());
    }

    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnChanged;
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior b in e.OldItems) b.Detach();
            if (e.NewItems != null)
                foreach (Behavior b in e.NewItems) b.Attach(owner);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsInternalProperty = DependencyProperty.RegisterAttached(
            "BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsInternalProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(element);
                element.SetValue(BehaviorsInternalProperty, behaviors);
            }
            return behaviors;
        }
    }
}

// Stands in for System.Windows.Interactivity's Interaction.Behaviors attached collection: behaviors added to it in
// XAML are attached to the element that holds the collection.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        /// <summary>
        /// Registered under another name than the XAML property, so that XAML adds to the collection that
        /// GetBehaviors creates instead of setting a new one.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject dependencyObject)
        {
            var behaviors = (BehaviorCollection)dependencyObject.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(dependencyObject);
                dependencyObject.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _associatedObject;

        internal BehaviorCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();

            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_associatedObject);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(_associatedObject);
    }
}

using System;
using System.Windows;
using System.Windows.Data;

namespace BrirarelLib.Utils
{
    public class DependencyPropertyValueChangedEventArgs : EventArgs
    {
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public DependencyPropertyValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    /// <summary>
    /// Watches a dependency property of an element through a binding, and raises ValueChanged with
    /// the old and new value each time it changes.
    /// </summary>
    public class DependencyPropertyChangedListener : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(DependencyPropertyChangedListener), new PropertyMetadata(null, OnValueChanged));

        public event EventHandler<DependencyPropertyValueChangedEventArgs> ValueChanged;

        public static DependencyPropertyChangedListener Create(DependencyObject element, string propertyPath)
        {
            var listener = new DependencyPropertyChangedListener();
            // Silverlight binds only to FrameworkElement targets, hence the listener's base class.
            listener.SetBinding(ValueProperty, new Binding(propertyPath) { Source = element });
            return listener;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listener = (DependencyPropertyChangedListener)d;
            if (listener.ValueChanged != null)
                listener.ValueChanged(listener, new DependencyPropertyValueChangedEventArgs(e.OldValue, e.NewValue));
        }
    }
}

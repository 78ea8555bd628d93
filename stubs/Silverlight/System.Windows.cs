// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static bool operator ==(Point point1, Point point2)
        {
            return point1.X == point2.X && point1.Y == point2.Y;
        }

        public static bool operator !=(Point point1, Point point2)
        {
            return !(point1 == point2);
        }

        public override bool Equals(object o)
        {
            return o is Point && (Point)o == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        internal object DefaultValue { get; }

        internal PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private DependencyProperty(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        internal object DefaultValue { get; }

        internal PropertyChangedCallback PropertyChangedCallback { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name and ownerType arguments are ignored here, so a property is known only by
            // the returned object, unlike Silverlight, which registers it by name on the owner
            // type.
            object defaultValue = typeMetadata.DefaultValue;
            if (defaultValue == null && propertyType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(propertyType);
            }
            return new DependencyProperty(defaultValue, typeMetadata.PropertyChangedCallback);
        }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _localValues = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UIDispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            // Only local values and defaults exist here, where Silverlight also weighs styles,
            // template bindings and animations in working out a property's value.
            return _localValues.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            _localValues[dp] = value;
            if (!Equals(oldValue, value) && dp.PropertyChangedCallback != null)
            {
                dp.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(oldValue, value));
            }
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _localValues.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1d));

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public double ActualWidth { get; internal set; }

        public double ActualHeight { get; internal set; }

        public virtual void OnApplyTemplate()
        {
        }
    }

    public sealed class ExceptionRoutedEventArgs : EventArgs
    {
        internal ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }
}

// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public sealed class ControlTemplate
    {
        private readonly XElement _content;

        internal ControlTemplate(XElement content)
        {
            _content = content;
        }

        /// <summary>
        /// Builds a fresh element tree from the template's content and records its named elements.
        /// {TemplateBinding ...} values are left out: nothing is laid out.
        /// </summary>
        internal UIElement LoadContent(IDictionary<string, DependencyObject> namedElements)
        {
            return Create(_content, namedElements);
        }

        private static UIElement Create(XElement element, IDictionary<string, DependencyObject> namedElements)
        {
            FrameworkElement created;
            switch (element.Name.LocalName)
            {
                case "Canvas":
                    created = new Canvas();
                    break;
                case "Image":
                    created = new Image();
                    break;
                default:
                    // Any element other than Canvas and Image throws here, where Silverlight's
                    // XAML parser builds whatever element type the markup names.
                    throw new NotSupportedException("The stand-in has no element " + element.Name.LocalName + ".");
            }

            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Value.StartsWith("{TemplateBinding"))
                {
                    continue;
                }
                if (attribute.Name.LocalName == "Name")
                {
                    namedElements[attribute.Value] = created;
                    continue;
                }
                PropertyInfo property = created.GetType().GetProperty(attribute.Name.LocalName);
                property.SetValue(created, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
            }

            foreach (XElement child in element.Elements())
            {
                ((Canvas)created).Children.Add(Create(child, namedElements));
            }
            return created;
        }
    }

    public class Control : FrameworkElement
    {
        private readonly Dictionary<string, DependencyObject> _templateChildren = new Dictionary<string, DependencyObject>();
        private ControlTemplate _appliedTemplate;

        public ControlTemplate Template { get; set; }

        internal UIElement TemplateRoot { get; private set; }

        public bool ApplyTemplate()
        {
            if (Template == null || Template == _appliedTemplate)
            {
                return false;
            }

            _appliedTemplate = Template;
            _templateChildren.Clear();
            TemplateRoot = Template.LoadContent(_templateChildren);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            DependencyObject child;
            _templateChildren.TryGetValue(childName, out child);
            return child;
        }
    }

    public class Canvas : FrameworkElement
    {
        public Collection<UIElement> Children { get; } = new Collection<UIElement>();
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(OnSourcePropertyChanged));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch { get; set; }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)d;
            BitmapImage bitmap = e.NewValue as BitmapImage;
            if (bitmap != null)
            {
                // Silverlight downloads asynchronously: the load runs when the dispatcher gets to it.
                image.Dispatcher.BeginInvoke(() => image.Load(bitmap));
            }
        }

        private void Load(BitmapImage bitmap)
        {
            try
            {
                bitmap.Decode();
            }
            catch (Exception ex)
            {
                if (ImageFailed != null)
                {
                    ImageFailed(this, new ExceptionRoutedEventArgs(ex));
                }
                return;
            }

            // Stretch None in a Canvas: the image takes its natural size.
            ActualWidth = bitmap.PixelWidth;
            ActualHeight = bitmap.PixelHeight;
            // The size is taken straight from the file header and DownloadProgress fires once, at
            // 100, after decoding, where Silverlight sets ActualWidth and ActualHeight in a layout
            // pass and reports progress as the bytes arrive.
            bitmap.OnDownloadProgress(100);
        }
    }
}

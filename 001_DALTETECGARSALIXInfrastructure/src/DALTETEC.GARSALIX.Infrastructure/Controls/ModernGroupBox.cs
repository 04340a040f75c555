using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// ModernGroupBox is a group box control with a title, header content and an expanded state.
    /// </summary>
    public class ModernGroupBox : UserControl
    {

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ModernGroupBox), new UIPropertyMetadata(null));

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="ModernGroupBox"/> class. 
		/// </summary>
        static ModernGroupBox()
        {
            // The default style key points at this type, so the control uses its own theme style
            // rather than the one for UserControl.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ModernGroupBox), new FrameworkPropertyMetadata(typeof(ModernGroupBox)));
        }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register(
            "HeaderContent", typeof(object), typeof(ModernGroupBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Registered as bool with default false, so the unboxing cast in IsExpanded never meets
        /// null.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded",
            typeof(bool), typeof(ModernGroupBox), new UIPropertyMetadata(false));


        #endregion


        #region public methods

        /// <summary>
        /// Gets or sets the <see cref="ModernGroupBox"/> title.
        /// </summary>
        public string Title
        {
            // An unset Title reads as null, matching the registered default.
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool) GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #endregion

    }
}

/*
 * Holds the state of a progress display as dependency properties: a Minimum to Maximum range with
 * a current Value, a Title and a Description, and IsActive and HasError flags. The class has no
 * behaviour of its own. A style keyed on this type supplies the visuals and binds to these
 * properties, so callers drive the display only by setting or binding them.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class ProgressMonitor : UserControl
    {
        #region Declarations

        /// <summary>
        /// Defaults give a range of 0 to 100 that starts at 0. No coercion or validation callback
        /// is registered, so Value is not clamped to the range and Minimum may be larger than
        /// Maximum; whatever renders these values has to cope with that.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = 
            DependencyProperty.Register("Minimum", typeof(int), typeof(ProgressMonitor), new UIPropertyMetadata(0));
        public static readonly DependencyProperty MaximumProperty = 
            DependencyProperty.Register("Maximum", typeof(int), typeof(ProgressMonitor), new UIPropertyMetadata(100));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(ProgressMonitor), new UIPropertyMetadata(0));
        /// <summary>
        /// Title and Description default to null, so anything bound to them in the template gets no
        /// text until they are set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = 
            DependencyProperty.Register("Title", typeof(string), typeof(ProgressMonitor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ProgressMonitor), new UIPropertyMetadata(null));
        /// <summary>
        /// IsActive and HasError both start false and are set independently, so both can be true at
        /// the same time.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressMonitor), new UIPropertyMetadata(false));
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(ProgressMonitor), new UIPropertyMetadata(false));

        #endregion

        #region Constructors

        static ProgressMonitor()
        {
            // Replaces the default style key inherited from UserControl so that WPF looks for a
            // style keyed by ProgressMonitor; without such a style, UserControl's own style
            // applies and none of these properties are shown.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressMonitor), new FrameworkPropertyMetadata(typeof(ProgressMonitor)));
        }

        #endregion

        #region Properties

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }
        public string Description
        {
            get { return GetValue(DescriptionProperty) as string; }
            set { SetValue(DescriptionProperty, value); }
        }
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        #endregion
    }
}

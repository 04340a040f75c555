/*
 * Wraps a templated ToggleButton named PART_ToggleButton and keeps its checked state in step with
 * a bindable IsChecked property. Changes flow both ways. Setting IsChecked pushes the value into
 * the inner button through a property-changed callback. When the user toggles the inner button,
 * the new state is written back to IsChecked and this control raises its own Checked or Unchecked
 * event. The loop stops after one pass because neither side reports a change when the new value
 * equals the current one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class ToggleSwitch : UserControl
    {
        #region Declarations

        /// <summary>
        /// Null until a template is applied, and it stays null if the template has no ToggleButton
        /// with that name; both places that read the field check for null first.
        /// </summary>
        private ToggleButton PART_ToggleButton;

        /// <summary>
        /// Header defaults to an empty string rather than null; OnText and OffText default to the
        /// literal labels for the two states.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register("Footer", typeof(object), typeof(ToggleSwitch), new UIPropertyMetadata(null));
        public static readonly DependencyProperty OnTextProperty =
            DependencyProperty.Register("OnText", typeof(object), typeof(ToggleSwitch), new UIPropertyMetadata("On"));
        public static readonly DependencyProperty OffTextProperty =
            DependencyProperty.Register("OffText", typeof(object), typeof(ToggleSwitch), new UIPropertyMetadata("Off"));
        /// <summary>
        /// Binds two-way by default, so a plain binding on IsChecked also receives the user's
        /// toggles without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(Boolean), typeof(ToggleSwitch), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        #endregion

        #region Constructors

        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        #endregion

        #region Properties

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }
        public object OnText
        {
            get { return GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }
        public object OffText
        {
            get { return GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }
        public Boolean IsChecked
		{
			get { return (Boolean) GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The lookup happens here because the inner button exists only once the template has
            // been built. If it is missing, IsChecked still works as a property, but clicks never
            // reach it.
            PART_ToggleButton = GetTemplateChild("PART_ToggleButton") as ToggleButton;
            if (PART_ToggleButton != null)
            {
                PART_ToggleButton.Checked += PART_ToggleButton_Checked;
                PART_ToggleButton.Unchecked += PART_ToggleButton_Unchecked;
            }
        }

        #endregion
        
        #region Private Methods

        #region Event Handler

        /// <summary>
        /// Runs on every IsChecked change, including changes made by the inner-button handlers; in
        /// that case the button already holds the value and the assignment changes nothing. Before
        /// the template is applied, the value is only stored.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleSwitch ts = (ToggleSwitch)d;
            if (ts.PART_ToggleButton != null) ts.PART_ToggleButton.IsChecked = (bool)e.NewValue;
        }

        #endregion
        
        #region Manejadores del evento interno de los ToggleButton

        /// <summary>
        /// Sets IsChecked before raising Checked so that listeners see the updated property. The
        /// event passes on the inner button's RoutedEventArgs but names this control as the sender.
        /// </summary>
        private void PART_ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			IsChecked = true;
            if (Checked != null)
                Checked(this, e);
		}
		private void PART_ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			IsChecked = false;
            if (Unchecked != null)
                Unchecked(this, e);
        }
		
        #endregion

        #endregion

        #region Public Events

        /// <summary>
        /// These are plain CLR events, not routed events, so they do not bubble. They fire only
        /// when the inner button changes state, which includes code setting IsChecked after the
        /// template exists but not before.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
 
        #endregion
    }
}

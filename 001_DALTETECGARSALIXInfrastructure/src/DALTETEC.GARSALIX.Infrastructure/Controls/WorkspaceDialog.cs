using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Modern dialog window.
    /// </summary>
    public class WorkspaceDialog : UserControl
    {
        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(WorkspaceDialog), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the TitleTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleTemplateProperty = DependencyProperty.Register("TitleTemplate", typeof(DataTemplate), typeof(WorkspaceDialog), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the CommandBoxItems dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandBoxItemsProperty = DependencyProperty.Register("CommandBoxItems", typeof(FrameworkElementCollection), typeof(WorkspaceDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the BottomBarContent dependency property.
        /// </summary>
        public static readonly DependencyProperty BottomBarContentProperty = DependencyProperty.Register("BottomBarContent", typeof(FrameworkElement), typeof(WorkspaceDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// A no-op delegate, invoked only to let the dispatcher process pending work up to Render
        /// priority.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Initializes the <see cref="WorkspaceDialog"/> class.
        /// </summary>
        static WorkspaceDialog()
        {
            // Associate the modern dialog with the modern style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WorkspaceDialog), new FrameworkPropertyMetadata(typeof(WorkspaceDialog)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceDialog"/> class.
        /// </summary>
        public WorkspaceDialog()
        {
            // Set per instance, because a collection given as the metadata default would be shared
            // by every dialog.
            CommandBoxItems = new FrameworkElementCollection();
            MaximizeCommand = new Command(MaximizeCommandExecute, MaximizeCommandCanExecute);
            RestoreCommand = new Command(RestoreCommandExecute, RestoreCommandCanExecute);
        }

        /// <summary>
        /// Gets or sets the Title of the modern dialog.
        /// </summary>
        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TitleTemplate for the title part of the modern window.
        /// </summary>
        public DataTemplate TitleTemplate
        {
            get { return this.GetValue(TitleTemplateProperty) as DataTemplate; }
            set { SetValue(TitleTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command button panel.
        /// </summary>
        public FrameworkElementCollection CommandBoxItems
        {
            get { return (FrameworkElementCollection)GetValue(CommandBoxItemsProperty); }
            set { SetValue(CommandBoxItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the bottom bar content.
        /// </summary>
        public FrameworkElement BottomBarContent
        {
            get { return (FrameworkElement)GetValue(BottomBarContentProperty); }
            set { SetValue(BottomBarContentProperty, value); }
        }

        public Command MaximizeCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Maximize is enabled only when the dialog is centred both ways, and Restore only when it
        /// is stretched both ways. Any other mix of alignments disables both.
        /// </summary>
        public Boolean MaximizeCommandCanExecute(object param)
        {
            return (this.HorizontalAlignment == HorizontalAlignment.Center &&
            this.VerticalAlignment == VerticalAlignment.Center);
        }

        public void MaximizeCommandExecute(object param)
        {
            // These local values take precedence over alignments set by a style.
            this.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            this.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);
            InvalidateSizeEx();
        }

        public Command RestoreCommand
        {
            get;
            set;
        }

        public Boolean RestoreCommandCanExecute(object param)
        {
            return (this.HorizontalAlignment == HorizontalAlignment.Stretch &&
            this.VerticalAlignment == VerticalAlignment.Stretch);
        }

        public void RestoreCommandExecute(object param)
        {
            this.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            this.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            InvalidateSizeEx();
        }

        protected virtual void InvalidateSizeEx()
        {
            // Each Render-priority Invoke waits until the queued layout work has run. The dialog
            // is therefore laid out once at height 0 and then again unbounded. MaxHeight always
            // ends as infinity, replacing any value set earlier.
            MaxHeight = 0;
            DispatcherHelper.CurrentDispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            MaxHeight = Double.PositiveInfinity;
            DispatcherHelper.CurrentDispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}

/*
 * Defines attached properties that XAML elements inside an UploadDialog use to set the dialog's
 * title, description and progress. Each property has the usual static getter and setter. Its
 * change callback looks up the enclosing UploadDialog from the element and copies the new value
 * onto that dialog's ViewModel. The callback only runs when a value changes. It does nothing when
 * the target is not a FrameworkElement, has no UploadDialog ancestor, or that dialog has no
 * ViewModel, so such a value stays on the element and this class does not push it later.
 */
using System.Collections.Generic;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views
{
    public class UploadDialogDefinitions : FrameworkElement
    {
        #region Properties    

        #region Title

        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(UploadDialogDefinitions), new PropertyMetadata(null, TitleChanged));

        public static string GetTitle(DependencyObject obj)
        {
            return obj.GetValue(TitleProperty) as string;
        }

        public static void SetTitle(DependencyObject obj, string value)
        {
            obj.SetValue(TitleProperty, value);
        }

        private static void TitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The dialog is resolved anew on every change, so an element that now sits in a
            // different dialog updates that dialog's view model.
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.Title = UploadDialogDefinitions.GetTitle(d);
        }

        #endregion Title

        #region Description

        /// <summary>
        /// Description follows the same pattern as Title: a null default, copied as a string to the
        /// view model.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached("Description", typeof(string), typeof(UploadDialogDefinitions), new PropertyMetadata(null, DescriptionChanged));

        public static string GetDescription(DependencyObject obj)
        {
            return obj.GetValue(DescriptionProperty) as string;
        }

        public static void SetDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DescriptionProperty, value);
        }

        private static void DescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.Description = UploadDialogDefinitions.GetDescription(d);
        }

        #endregion Description

        #region HasProgress

        /// <summary>
        /// Nullable so the default can be null; the callback turns null into false before it
        /// reaches the view model, e.g. clearing the value yields HasProgress false.
        /// </summary>
        public static readonly DependencyProperty HasProgressProperty = DependencyProperty.RegisterAttached("HasProgress", typeof(bool?), typeof(UploadDialogDefinitions), new PropertyMetadata(null, HasProgressChanged));

        public static bool? GetHasProgress(DependencyObject obj)
        {
            return (bool?)obj.GetValue(HasProgressProperty);
        }

        public static void SetHasProgress(DependencyObject obj, bool? value)
        {
            obj.SetValue(HasProgressProperty, value);
        }

        private static void HasProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.HasProgress = GetHasProgress(d) ?? false;
        }

        #endregion HasProgress

        #region ProgressMinimum

        /// <summary>
        /// All three progress properties default to -1, and because the callback fires only on
        /// change, setting -1 explicitly never updates the view model.
        /// </summary>
        public static readonly DependencyProperty ProgressMinimumProperty = DependencyProperty.RegisterAttached("ProgressMinimum", typeof(int), typeof(UploadDialogDefinitions), new PropertyMetadata(-1, ProgressMinimumChanged));

        public static int GetProgressMinimum(DependencyObject obj)
        {
            return (int)obj.GetValue(ProgressMinimumProperty);
        }

        public static void SetProgressMinimum(DependencyObject obj, int value)
        {
            obj.SetValue(ProgressMinimumProperty, value);
        }

        private static void ProgressMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.ProgressMinimum = GetProgressMinimum(d);
        }

        #endregion ProgressMinimum

        #region ProgressMaximum

        /// <summary>
        /// As with ProgressMinimum, the initial -1 is never pushed, so the view model keeps
        /// whatever maximum it had until a different value is set.
        /// </summary>
        public static readonly DependencyProperty ProgressMaximumProperty = DependencyProperty.RegisterAttached("ProgressMaximum", typeof(int), typeof(UploadDialogDefinitions), new PropertyMetadata(-1, ProgressMaximumChanged));

        public static int GetProgressMaximum(DependencyObject obj)
        {
            return (int)obj.GetValue(ProgressMaximumProperty);
        }

        public static void SetProgressMaximum(DependencyObject obj, int value)
        {
            obj.SetValue(ProgressMaximumProperty, value);
        }

        private static void ProgressMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.ProgressMaximum = GetProgressMaximum(d);
        }

        #endregion ProgressMaximum

        #region ProgressValue

        /// <summary>
        /// Setting the value to 40 with minimum 0 and maximum 100 writes 40 to ProgressValue on the
        /// dialog's view model; no clamping to the range is done here.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.RegisterAttached("ProgressValue", typeof(int), typeof(UploadDialogDefinitions), new PropertyMetadata(-1, ProgressValueChanged));

        public static int GetProgressValue(DependencyObject obj)
        {
            return (int)obj.GetValue(ProgressValueProperty);
        }

        public static void SetProgressValue(DependencyObject obj, int value)
        {
            obj.SetValue(ProgressValueProperty, value);
        }

        private static void ProgressValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadDialog dialog = GetUploadDialog(d);
            if (dialog != null)
                dialog.ViewModel.ProgressValue = GetProgressValue(d);
        }

        #endregion ProgressValues

        #endregion Properties

        #region Private implementation

        /// <summary>
        /// Returns the nearest UploadDialog ancestor found by GetParent, but only when its
        /// ViewModel is set, so every callback needs just a single null check.
        /// </summary>
        private static UploadDialog GetUploadDialog(DependencyObject d)
        {
            UploadDialog dialog = null;
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                UploadDialog parentWindow = element.GetParent<UploadDialog>();
                if (parentWindow != null && parentWindow.ViewModel != null)
                    dialog = parentWindow;
            }

            return dialog;
        }

        #endregion
    }
}

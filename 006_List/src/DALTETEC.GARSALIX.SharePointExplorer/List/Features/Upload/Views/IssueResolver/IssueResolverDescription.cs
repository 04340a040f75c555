/*
 * Defines an attached Text property that forwards its value to the enclosing IssueResolverView.
 * When Text changes on a FrameworkElement, the ancestor view is looked up and its
 * ViewModel.Description is set to the new text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.IssueResolver
{
    public class IssueResolverDescription : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            "Text",
            typeof(string),
            typeof(IssueResolverDescription),
            new PropertyMetadata(null, TextChanged));
        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;

            if (element != null)
            {
                // Nothing is forwarded if no IssueResolverView ancestor is found or that view has
                // no ViewModel yet. The callback runs only on a change, so a value that was
                // skipped is not tried again.
                var issueResolverView = element.GetParent<IssueResolverView>();

                if (issueResolverView != null && issueResolverView.ViewModel != null)
                {
                    issueResolverView.ViewModel.Description = IssueResolverDescription.GetText(d);
                }
            }
        }
    }
}

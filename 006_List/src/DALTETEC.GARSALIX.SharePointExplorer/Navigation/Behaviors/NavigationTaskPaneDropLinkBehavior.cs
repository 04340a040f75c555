/*
 * Turns the attached WPF element into a drop zone for links and shows a separate DropTarget
 * element while a suitable drag passes over it. Handlers are hooked up once the element has loaded
 * and removed again when it unloads. On drag-over, the code checks the payload formats, reveals
 * the target, and offers a Link effect only when the pointer is over the target. On drop, it hides
 * the target and, for URL payloads, reads the dragged address and hands it as a string to
 * LinkDropCommand. Leaving the target hides it unless the pointer is still over the attached
 * element.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using System.IO;
namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Behaviors {
  public class NavigationTaskPaneDropLinkBehavior : Behavior<FrameworkElement> {

    public FrameworkElement DropTarget {
      get {
        return (FrameworkElement)GetValue(DropTargetProperty);
      }
      set {
        SetValue(DropTargetProperty, value);
      }
    }

    public ICommand LinkDropCommand {
      get {
        return (ICommand)GetValue(LinkDropCommandProperty);
      }
      set {
        SetValue(LinkDropCommandProperty, value);
      }
    }

    protected override void OnAttached() {
      base.OnAttached();
      // Wiring is deferred to Loaded, so DropTarget must already be set when the element loads,
      // because the Loaded handler uses it without a null check.
      this.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);
    }

    protected override void OnChanged() {
      base.OnChanged();
    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e) {
      this.AssociatedObject.AllowDrop = true;
      this.AssociatedObject.Unloaded += new RoutedEventHandler(AssociatedObject_Unloaded);
      this.AssociatedObject.PreviewDragOver += new DragEventHandler(AssociatedObject_PreviewDragOver);
      this.AssociatedObject.PreviewDrop += new DragEventHandler(AssociatedObject_PreviewDrop);
      this.AssociatedObject.PreviewDragLeave += new DragEventHandler(AssociatedObject_PreviewDragLeave);

      DropTarget.AllowDrop = true;
      DropTarget.PreviewDragLeave += new DragEventHandler(DropTarget_PreviewDragLeave);
    }

    private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e) {
      // Removal with new delegate instances still detaches the handlers, because delegate equality
      // compares the target object and the method.
      this.AssociatedObject.Unloaded -= new RoutedEventHandler(AssociatedObject_Unloaded);
      this.AssociatedObject.PreviewDragOver -= new DragEventHandler(AssociatedObject_PreviewDragOver);
      this.AssociatedObject.PreviewDrop -= new DragEventHandler(AssociatedObject_PreviewDrop);
      this.AssociatedObject.PreviewDragLeave -= new DragEventHandler(AssociatedObject_PreviewDragLeave);


      DropTarget.PreviewDragLeave -= new DragEventHandler(DropTarget_PreviewDragLeave);
    }

    public static readonly DependencyProperty DropTargetProperty = DependencyProperty.Register(
      "DropTarget", typeof(FrameworkElement), typeof(NavigationTaskPaneDropLinkBehavior), new PropertyMetadata(null)
    );

    public static readonly DependencyProperty LinkDropCommandProperty = DependencyProperty.Register(
      "LinkDropCommand", typeof(ICommand), typeof(NavigationTaskPaneDropLinkBehavior), new PropertyMetadata(null)
    );

    /// <summary>
    /// Hit-tests DropTarget at the pointer position relative to itself. A hit on the target or on
    /// any FrameworkElement inside it returns true. A hit on a visual that is not a
    /// FrameworkElement, or no hit at all, returns false.
    /// </summary>
    private bool IsDropTarget(DragEventArgs e) {
      HitTestResult result = VisualTreeHelper.HitTest(DropTarget, e.GetPosition(DropTarget));
      if (result != null) {
        FrameworkElement visual = result.VisualHit as FrameworkElement;
        if (visual != null) {
          if (visual == DropTarget) return true;
          if (DropTarget.IsAncestorOf(visual)) return true;
        }
      }

      return false;
    }

    private void AssociatedObject_PreviewDragOver(object sender, DragEventArgs e) {
      DataObject dataObject = e.Data as DataObject;


      if (DropTarget != null) {
        bool isGARSALIX = dataObject.GetFormats().Contains("ISPNavigationElement");
        // A link must carry both the URL format and a text format, and it is rejected when the
        // RenPrivateSourceFolder format is also present.
        bool isLink = dataObject.GetFormats().Contains("UniformResourceLocator") && dataObject.GetFormats().Contains("Text") && !dataObject.GetFormats().Contains("RenPrivateSourceFolder");
        bool isValid = isGARSALIX || isLink;

        if (isValid) {
          // Starting from None and marking the event handled refuses valid drags anywhere outside
          // the target and stops further drag-over handling for them. The two checks below then
          // upgrade the effect to Link.
          e.Effects = DragDropEffects.None;
          e.Handled = true;
          if (DropTarget.Visibility != Visibility.Visible) DropTarget.Visibility = Visibility.Visible;
       
            if (IsDropTarget(e)) {
              e.Effects = DragDropEffects.Link;
              e.Handled = true;
            }

            // Either this check or the hit test is enough on its own to allow Link.
            if (DropTarget.IsMouseOver || DropTarget.IsMouseDirectlyOver) {
              e.Effects = DragDropEffects.Link;
              e.Handled = true;
            }
        }
      }
    }

    private void AssociatedObject_PreviewDrop(object sender, DragEventArgs e) {
      // The drop is acted on only while the target is visible, which drag-over arranges only for
      // valid payloads. A drop anywhere on the attached element then counts.
      if (DropTarget != null && DropTarget.Visibility == Visibility.Visible) {
        e.Handled = true;
        DropTarget.Visibility = Visibility.Collapsed;

        DataObject dataObject = e.Data as DataObject;

        // Payloads in the navigation format go to AddFavorite; all others, including URL drops, go
        // to AddSite.
        if (dataObject.GetFormats().Contains("ISPNavigationElement")) {
          AddFavorite(dataObject);
        } else {
          AddSite(dataObject);
        }
      }
    }
    private void AssociatedObject_PreviewDragLeave(object sender, DragEventArgs e) {
    }

    private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e) {
      // Moving from the target back into the surrounding element keeps the target visible, so it
      // can be re-entered during the same drag.
      if (this.AssociatedObject.IsMouseOver) return;
      if (DropTarget != null && DropTarget.Visibility == Visibility.Visible) {
        DropTarget.Visibility = Visibility.Collapsed;
      }
    }

    private void AddSite(DataObject dataObject) {
      try {
        // Only URL data delivered as a MemoryStream is used; any other data type is ignored
        // without a message.
        if (dataObject.GetData("UniformResourceLocator") is MemoryStream urlStream) {
          string url = null;

          using (StreamReader reader = new StreamReader(urlStream)) {
            url = reader.ReadToEnd();
            // Removes NUL characters from the decoded text, such as a trailing terminator, so they
            // do not become part of the address.
            url = url.Replace("\0", String.Empty);
          }
          // RelativeOrAbsolute accepts nearly any text. OriginalString passes on the address as it
          // was read, not a normalized form.
          if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri collectionUri)) {
            if (LinkDropCommand != null && LinkDropCommand.CanExecute(collectionUri.OriginalString)) {
              LinkDropCommand.Execute(collectionUri.OriginalString);
            }
          }
        }
      } catch (Exception ex) {

        // A failure while reading the address or running the command is shown to the user as the
        // full exception text instead of escaping the drop handler.
        MessageBox.Show(ex.ToString());
      }
    }

    private void AddFavorite(DataObject dataObject) {
    }

  }
}

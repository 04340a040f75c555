/*
 * A table-view column for one list field. The constructor stores the field and uses it as the
 * header. It then builds the cell and header templates from the IListFieldTemplateProviderService
 * resolved through ServiceLocator. The cell template binds a ContentPresenter to the row's value
 * for the field and applies the provider's content template. The provider also supplies a layout
 * manager, which is kept in FieldLayoutManager. GetDesiredWidth later asks that manager for a
 * content width, keeps the result at or above the current width, and can cap it at
 * OverridenMaxWidth. Any exception from the provider is swallowed, which leaves the templates
 * incomplete.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
  public class ListItemsContainerTableViewFieldColumn : ListItemsContainerTableViewColumn
  {
    private const int MINIMUM_COLUMN_WIDTH = 60;
  
    #region Properties

    public FieldViewModel Field { get; private set; }
    public IListFieldLayoutManager FieldLayoutManager { get; set; }
    public bool OverrideMaxWidth { get; set; }
    public double OverridenMaxWidth { get; set; }
    #endregion

    #region Constructors

    public ListItemsContainerTableViewFieldColumn(FieldViewModel field, double minWidth, double maxWidth, bool overrideMaxWidth, double overridenMaxWidth)
    {
      // Field must be set before the template selectors run, because both read Field.View and
      // Field.SPField.
      Field = field;
      Header = Field;

      CellTemplate = SelectCellTemplate();
      HeaderTemplate = SelectHeaderTemplate();

      MinWidth = minWidth;
      MaxWidth = maxWidth;
      OverrideMaxWidth = overrideMaxWidth;
      OverridenMaxWidth = overridenMaxWidth;
      this.Width = Double.NaN;
    }
    #endregion

    private DataTemplate SelectCellTemplate()
    {
      DataTemplate dataTemplate = new DataTemplate();

      try
      {
        FrameworkElementFactory cellPresenter =
          new FrameworkElementFactory(typeof(ContentPresenter));

        dataTemplate.VisualTree = cellPresenter;

        // The path uses the row item's indexer, so a field whose internal name is Title binds to
        // "[Title]".
        Binding binding = 
          new Binding(String.Format("[{0}]", Field.InternalName));

        cellPresenter.SetBinding(ContentPresenter.ContentProperty, binding);

        DataTemplate contentTemplate = null;
        IListFieldLayoutManager fieldLayoutManager;
        IListFieldTemplateProviderService templateProvider = 
          ServiceLocator.Current.GetInstance<IListFieldTemplateProviderService>();

        templateProvider.GetCellTemplate(Field.View.List.SPList,
                                           Field.View.SPView,
                                           Field.SPField,
                                           out contentTemplate,
                                           out fieldLayoutManager);
        // FieldLayoutManager is set only as a side effect of building the cell template, and
        // GetDesiredWidth depends on it.
        FieldLayoutManager = fieldLayoutManager;
        cellPresenter.SetValue(ContentPresenter.ContentTemplateProperty, 
                               contentTemplate);

      }
      catch (Exception)
      {
      }

      // If the provider call throws, the template is still returned, but it may have no content
      // template.
      return dataTemplate;
    }

    private DataTemplate SelectHeaderTemplate()
    {
      DataTemplate headerTemplate = null;

      try
      {
        IListFieldTemplateProviderService templateProvider =
          ServiceLocator.Current.GetInstance<IListFieldTemplateProviderService>();

        templateProvider.GetColumnHeaderTemplate(Field.View.List.SPList,
                                                   Field.View.SPView,
                                                   Field.SPField,
                                                   out headerTemplate);
      }
      catch
      {
      }

      // If the lookup fails, this is null.
      return headerTemplate;
    }

    public override double GetDesiredWidth()
    {
      double actualWidth = this.ActualWidth;
      // The base width is kept unless a layout manager exists.
      double desiredWidth = base.GetDesiredWidth();

      try
      {
        if (FieldLayoutManager != null)
        {
          double contentDesiredWidth = Double.NaN;
          bool mustCanonicalizeWidth = false;

          // With no items, the manager is not consulted and contentDesiredWidth stays NaN. NaN
          // fails both later comparisons, so NaN is returned.
          if (Field.View.Items.Count > 0)
          {
            FieldLayoutManager.GetDesiredTableViewColumnWidth(Field.View,
                                                              Field,
                                                              MinWidth,
                                                              MaxWidth,
                                                              out contentDesiredWidth,
                                                              out mustCanonicalizeWidth);
          }

          desiredWidth = contentDesiredWidth;
        }
      }
      catch(Exception)
      {
      }
      // The column never shrinks below its current width. For example, an actual width of 120 and
      // a content width of 90 give 120.
      if(desiredWidth < actualWidth)
        desiredWidth = actualWidth;

      // The cap applies after the floor. For example, a desired width of 150 with
      // OverridenMaxWidth 100 gives 100, even if that is below the actual width.
      if (OverrideMaxWidth && desiredWidth > OverridenMaxWidth)
        desiredWidth = OverridenMaxWidth;

      return desiredWidth;
    }
  }
}

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Number
{
    /// <summary>
    /// Column layout of a number field: as wide as its widest formatted number.
    /// </summary>
    public class NumberFieldLayoutManager : FieldLayoutManager
    {
        public NumberFieldLayoutManager()
            : base()
        {
        }
    }
}

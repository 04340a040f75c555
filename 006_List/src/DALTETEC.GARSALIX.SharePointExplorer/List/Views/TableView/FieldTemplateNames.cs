/*
 * Declares fixed string identifiers for the table view's column header and cell templates, grouped
 * by field kind. Most kinds come either as one header plus one cell identifier, or as a
 * single-line and multi-line cell pair. Common has separate pairs for single-value and multi-value
 * fields, and Url has hyperlink and image variants instead of line variants. The fields are static
 * readonly rather than const, so callers read each value at run time instead of copying it into
 * their own compiled code.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView
{
    public static class FieldTemplateNames
    {
        /// <summary>
        /// Attachments, Currency, DocIcon and Number each have exactly one header and one cell
        /// identifier, with no single-line or multi-line variants.
        /// </summary>
        public static readonly string AttachmentsFieldColumnHeaderTemplate = "SharePointExplorer_TableView_AttachmentsField_ColumnHeaderTemplate";
        public static readonly string AttachmentsFieldCellTemplate = "SharePointExplorer_TableView_AttachmentsField_CellTemplate";

        /// <summary>
        /// Common is the only kind with both a header identifier and line variants, split again
        /// into single-value and multi-value cells.
        /// </summary>
        public static readonly string CommonFieldColumnHeaderTemplate = "SharePointExplorer_TableView_CommonField_ColumnHeaderTemplate";
        public static readonly string CommonSingleValueFieldSingleLineCellTemplate = "SharePointExplorer_TableView_CommonSingleValueField_SingleLine_CellTemplate";
        public static readonly string CommonSingleValueFieldMultiLineCellTemplate = "SharePointExplorer_TableView_CommonSingleValueField_MultiLine_CellTemplate";
        public static readonly string CommonMultiValueFieldSingleLineCellTemplate = "SharePointExplorer_TableView_CommonMultiValueField_SingleLine_CellTemplate";
        public static readonly string CommonMultiValueFieldMultiLineCellTemplate = "SharePointExplorer_TableView_CommonMultiValueField_MultiLine_CellTemplate";

        public static readonly string CurrencyFieldColumnHeaderTemplate = "SharePointExplorer_TableView_CurrencyField_ColumnHeaderTemplate";
        public static readonly string CurrencyFieldCellTemplate = "SharePointExplorer_TableView_CurrencyField_CellTemplate";

        public static readonly string DocIconFieldColumnHeaderTemplate = "SharePointExplorer_TableView_DocIconField_ColumnHeaderTemplate";
        public static readonly string DocIconFieldCellTemplate = "SharePointExplorer_TableView_DocIconField_CellTemplate";

        /// <summary>
        /// LinkFilename, LinkTitle, Lookup and Note have no header identifier here, only a
        /// single-line and multi-line cell pair.
        /// </summary>
        public static readonly string LinkFilenameFieldSingleLineCellTemplate = "SharePointExplorer_TableView_LinkFilenameField_SingleLine_CellTemplate";
        public static readonly string LinkFilenameFieldMultiLineCellTemplate = "SharePointExplorer_TableView_LinkFilenameField_MultiLine_CellTemplate";

        public static readonly string LinkTitleFieldSingleLineCellTemplate = "SharePointExplorer_TableView_LinkTitleField_SingleLine_CellTemplate";
        public static readonly string LinkTitleFieldMultiLineCellTemplate = "SharePointExplorer_TableView_LinkTitleField_MultiLine_CellTemplate";

        public static readonly string LookupFieldSingleLineCellTemplate = "SharePointExplorer_TableView_LookupField_SingleLine_CellTemplate";
        public static readonly string LookupFieldMultiLineCellTemplate = "SharePointExplorer_TableView_LookupField_MultiLine_CellTemplate";

        public static readonly string NoteFieldSingleLineCellTemplate = "SharePointExplorer_TableView_NoteField_SingleLine_CellTemplate";
        public static readonly string NoteFieldMultiLineCellTemplate = "SharePointExplorer_TableView_NoteField_MultiLine_CellTemplate";

        public static readonly string NumberFieldColumnHeaderTemplate = "SharePointExplorer_TableView_NumberField_ColumnHeaderTemplate";
        public static readonly string NumberFieldCellTemplate = "SharePointExplorer_TableView_NumberField_CellTemplate";

        /// <summary>
        /// Url offers two cell identifiers distinguished by hyperlink or image rendering rather
        /// than by line count; every value in the class is distinct and starts with
        /// SharePointExplorer_TableView_.
        /// </summary>
        public static readonly string UrlFieldHyperlinkCellTemplate = "SharePointExplorer_TableView_UrlField_Hyperlink_CellTemplate";
        public static readonly string UrlFieldImageCellTemplate = "SharePointExplorer_TableView_UrlField_Image_CellTemplate";
    }
}

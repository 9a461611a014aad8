using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using CollegeLiveApp;

namespace CollegeLiveApp
{
    /// <summary>
    /// Class DashboardSectionView: DashboardSectionView.cs
    /// </summary>
    public class DashboardSectionView : baseView
    {
        public int DashboardSectionID { get; set; }
        public int DashboardID { get; set; }
        public int DashboardSectionTypeID { get; set; }
        /// <summary>
        /// Type code and display name kept alongside DashboardSectionTypeID; both are null until
        /// assigned.
        /// </summary>
        public string DashboardSectionTypeCode { get; set; }
        public string DashboardSectionTypeName { get; set; }
        public string DashboardSectionName { get; set; }
        public string DashboardSectionDescription { get; set; }
        public string SQLQuery { get; set; }
        public int? DatasourceID { get; set; }
        /// <summary>
        /// Connection details for the datasource. DatasourceID is nullable and these strings have
        /// no initializer, so each stays null until assigned.
        /// </summary>
        public string DatasourceDescription { get; set; }
        public string DatasourceServer { get; set; }
        public string DatasourceDatabaseName { get; set; }
        public string DatasourceUsername { get; set; }
        public string DatasourcePassword { get; set; }
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        public bool DatasourceWindowsAuthentication { get; set; }
        public int DashboardSectionOrder { get; set; }
        public bool DashboardSectionEnabled { get; set; }
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value> The width.</value>
        public int Width { get; set; }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value> The height.</value>
        public int? Height { get; set; }
        /// <summary>
        /// Gets or sets the ShowOnPageLoad.
        /// </summary>
        /// <value> ShowOnPageLoad.</value>
        public bool ShowOnPageLoad { get; set; }
        /// <summary>
        /// Gets or sets the chart minimum h axis value.
        /// </summary>
        /// <value> The chart minimum h axis value.</value>
        public int? ChartMinHAxisValue { get; set; }
        /// <summary>
        /// Gets or sets the chart maximum h axis value.
        /// </summary>
        /// <value> The chart maximum h axis value.</value>
        public int? ChartMaxHAxisValue { get; set; }
        /// <summary>
        /// Gets or sets the chart minimum v axis value.
        /// </summary>
        /// <value> The chart minimum v axis value.</value>
        public int? ChartMinVAxisValue { get; set; }
        /// <summary>
        /// Gets or sets the chart maximum v axis value.
        /// </summary>
        /// <value> The chart maximum v axis value.</value>
        public int? ChartMaxVAxisValue { get; set; }
        /// <summary>
        /// Gets or sets the chart has label.
        /// </summary>
        /// <value> The chart has label.</value>
        public bool ChartHasLabel { get; set; }
        /// <summary>
        /// Gets or sets the chart has legend.
        /// </summary>
        /// <value> The chart has legend.</value>
        public bool ChartHasLegend { get; set; }
        /// <summary>
        /// Gets or sets the HAxis label.
        /// </summary>
        /// <value> The label.</value>
        public string ChartHAxisLabel { get; set; }
        /// <summary>
        /// Gets or sets the VAxis label.
        /// </summary>
        /// <value> The label.</value>
        public string ChartVAxisLabel { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge red from.
        /// </summary>
        /// <value> The chart gauge red from.</value>
        public int? ChartGaugeRedFrom { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge red to.
        /// </summary>
        /// <value> The chart gauge red to.</value>
        public int? ChartGaugeRedTo { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge yellow from.
        /// </summary>
        /// <value> The chart gauge yellow from.</value>
        public int? ChartGaugeYellowFrom { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge yellow to.
        /// </summary>
        /// <value> The chart gauge yellow to.</value>
        public int? ChartGaugeYellowTo { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge green from.
        /// </summary>
        /// <value> The chart gauge green from.</value>
        public int? ChartGaugeGreenFrom { get; set; }
        /// <summary>
        /// Gets or sets the chart gauge green to.
        /// </summary>
        /// <value> The chart gauge green to.</value>
        public int? ChartGaugeGreenTo { get; set; }
        /// <summary>
        /// Gets or sets the chart is stacked.
        /// </summary>
        /// <value> The chart is stacked.</value>
        public bool ChartIsStacked { get; set; }
        /// <summary>
        /// Gets or sets the chart area height.
        /// </summary>
        /// <value> The chart area height.</value>
        public int? ChartAreaHeight { get; set; }
        /// <summary>
        /// Gets or sets the chart area width.
        /// </summary>
        /// <value> The chart area width.</value>
        public int? ChartAreaWidth { get; set; }
        /// <summary>
        /// Gets or sets the automatic reload.
        /// </summary>
        /// <value> The automatic reload.</value>
        public bool AutoReload { get; set; }
        /// <summary>
        /// Gets or sets the automatic reload minute.
        /// </summary>
        /// <value> The automatic reload minute.</value>
        public int? AutoReloadMinute { get; set; }
        /// <summary>
        /// Gets or sets the grid pager rows per page.
        /// </summary>
        /// <value> The grid pager rows per page.</value>
        public int? GridPagerRowsPerPage { get; set; }
        /// <summary>
        /// Gets or sets the grid has filter.
        /// </summary>
        /// <value> The grid has filter.</value>
        public bool GridHasFilter { get; set; }
        /// <summary>
        /// Gets or sets the grid has link.
        /// </summary>
        /// <value> The grid has link.</value>
        public bool GridHasLink { get; set; }
        /// <summary>
        /// Gets or sets the grid link URL.
        /// </summary>
        /// <value> The grid link URL.</value>
        public string GridLinkURL { get; set; }
        /// <summary>
        /// Gets or sets the tooltip column.
        /// </summary>
        /// <value> The tooltip column.</value>
        public string TooltipColumn { get; set; }
        /// <summary>
        /// Gets or sets the ActionTypeID
        /// </summary>
        /// <value> The ActionTypeID</value>
        public int? ActionTypeID { get; set; }
        /// <summary>
        /// The ActionTypeName
        /// </summary>
        public string ActionTypeName { get; set; }
        /// <summary>
        /// Gets or sets the ActionNumber.
        /// </summary>
        /// <value> The ActionNumber.</value>
        public int? ActionNumber { get; set; }
        /// <summary>
        /// Gets or sets the ActionDays
        /// </summary>
        /// <value> The ActionDays</value>
        public int? ActionDays { get; set; }
        /// <summary>
        /// Gets or sets the TemplateID
        /// </summary>
        /// <value> The TemplateID</value>
        public int? TemplateID { get; set; }
        /// <summary>
        /// The TemplateName
        /// </summary>
        public string TemplateName { get; set; }
        /// <summary>
        /// The GridFilterText
        /// </summary>
        public string GridFilterText { get; set; }
        /// <summary>
        /// The ContainStudentRefFilter
        /// </summary>
        public bool ContainStudentRefFilter { get; set; }
        /// <summary>
        /// The GridFilters
        /// </summary>
        public List<GridFilter> GridFilters { get; set; }
    }

    /// <summary>
    /// Class EditableSectionViewModel: EditableSectionViewModel.cs
    /// </summary>
    public class EditableSectionViewModel
    {

        #region |Class Properties|

        /// <summary>
        /// The EditableSectionView
        /// </summary>
        public EditableSectionView EditableSectionView { get; set; }
        /// <summary>
        /// The EditableSections
        /// </summary>
        public List<EditableSectionView> EditableSections { get; set; }
        /// <summary>
        /// The StudentID
        /// </summary>
        public int? StudentID { get; set; }
        /// <summary>
        /// The TemplateID
        /// </summary>
        public int TemplateID { get; set; }
        /// <summary>
        /// The HasTemplateMode
        /// </summary>
        public bool HasTemplateMode { get; set; }
        /// <summary>
        /// The vTemplateView
        /// </summary>
        public vTemplateView vTemplateView { get; set; }
        /// <summary>
        /// The GridMultipleRecords
        /// </summary>
        public Grid GridMultipleRecords { get; set; }
        /// <summary>
        /// The CanEditData
        /// </summary>
        public bool CanEditData { get; set; }
        /// <summary>
        /// The CanDeleteOrAddData
        /// </summary>
        public bool CanDeleteOrAddData { get; set; }
        /// <summary>
        /// The UserID
        /// </summary>
        public int? UserID { get; set; }
        /// <summary>
        /// The DashboardSectionView
        /// </summary>
        public DashboardSectionView DashboardSectionView { get; set; }
        /// <summary>
        /// The CacheTemplateView
        /// </summary>
        public List<CacheTemplateView> CacheTemplateView { get; set; }
        /// <summary>
        /// The StudentCount
        /// </summary>
        public int StudentCount { get; set; }
        #endregion
    }

    /// <summary>
    /// Class GridColumn: GridColumn.cs
    /// </summary>
    public class GridColumn
    {
        /// <summary>
        /// Unique GUID for display purpose, and sorting
        /// </summary>
        public string ColumnID { get; set; }

        /// <summary>
        /// Column name, used for the table header
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Post Column name used in the table body, because of Mustache JSON limitation, have to differentitate between Column name and the value
        /// </summary>
        public string PostColumnNameData { get; set; }

        /// <summary>
        /// Tool tip
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Width of this column
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// How to format this cell data, host needs to work with the . Syntax in gridFormatCellCustom
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Whether if enable the grid can be directly saved by user or not
        /// </summary>
        public bool CanDirectlySaveOnGrid { get; set; }

        /// <summary>
        /// CSS class for this column
        /// </summary>
        public string CSSClass { get; set; }

        /// <summary>
        /// Footer cells get the column's CSS class only when there is a footer value. Example:
        /// FooterValue null or "" gives "", while FooterValue "12" with CSSClass "total" gives
        /// "total".
        /// </summary>
        public string FooterCSSClass()
        {
            // Whitespace-only footer text is not empty here, so it still receives the class.
            if (string.IsNullOrEmpty(this.FooterValue))
            {
                // An empty string rather than null, so callers can render or concatenate it
                // directly.
                return "";
            }

            // This is null rather than "" when CSSClass was never set, even though a footer value
            // exists.
            return this.CSSClass;
        }

        /// <summary>
        /// Defaults to 1, so a new column draws a one-unit photo border unless it is set to 0.
        /// </summary>
        public int PhotoBorderWidth { get; set; } = 1;

        /// <summary>
        /// style for this column
        /// </summary>
        public string Style { get; set; }

        /// <summary>
        /// Whether the input is required or not
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Tooltip column ID
        /// </summary>
        public string TooltipColumnID { get; set; }

        /// <summary>
        /// Photo Method Loads, where to read the photo and load into grid
        /// </summary>
        public string PhotoMethodLoad { get; set; }

        /// <summary>
        /// Photo ID is the column ID on the JSON dataset which returning ID of photo file
        /// </summary>
        public string PhotoIDColumn { get; set; }

        /// <summary>
        /// Photo border colour ID, The ID of the column that dynamically generate the color
        /// </summary>
        public string PhotoBorderColourIDColumn { get; set; }

        /// <summary>
        /// Location of the no image image
        /// </summary>
        public string PhotoNoImageLocation { get; set; }

        /// <summary>
        /// Where we put / store the data store information
        /// </summary>
        public string DataStore { get; set; }

        /// <summary>
        /// Filter Column ID
        /// </summary>
        public string FilterColumnID { get; set; }

        /// <summary>
        /// Whether the footer value of the column or not
        /// </summary>
        public string FooterValue { get; set; }

        /// <summary>
        /// Whether the footer tooltip value of the column or not
        /// </summary>
        public string FooterValueTooltip { get; set; }

        /// <summary>
        /// Whether this column contain dropdown filter or not
        /// </summary>
        public bool HasDropdownFilter { get; set; }

        /// <summary>
        /// Whether if it is fixed scroll column or not
        /// </summary>
        public bool IsFixedScroll { get; set; }

        /// <summary>
        /// The BackgroundColour
        /// </summary>
        public string BackgroundColour { get; set; }
        /// <summary>
        /// The TextColour
        /// </summary>
        public string TextColour { get; set; }
        /// <summary>
        /// The Bold
        /// </summary>
        public bool Bold { get; set; }
        /// <summary>
        /// Whether if the filter is hidden or not
        /// </summary>
        public bool ShowElevatedFilter { get; set; }
        /// <summary>
        /// The BackgroundColourColumnID
        /// </summary>
        public string BackgroundColourColumnID { get; set; }
        /// <summary>
        /// The TextColourColumnID
        /// </summary>
        public string TextColourColumnID { get; set; }
    }

    /// <summary>
    /// One row of a dashboard section grid; GridColumn.ColumnID names the property a column shows.
    /// </summary>
    public class DashboardSectionGridView
    {
        public string String1 { get; set; }
        public string String2 { get; set; }
        public string String3 { get; set; }
        public string String4 { get; set; }
        public string String5 { get; set; }
        public string String6 { get; set; }
        public string String7 { get; set; }
        public string String8 { get; set; }
        public string String9 { get; set; }
        public string String10 { get; set; }
        public bool? Boolean1 { get; set; }
        public bool? Boolean2 { get; set; }
        public bool? Boolean3 { get; set; }
        public bool? Boolean4 { get; set; }
        public bool? Boolean5 { get; set; }
        public bool? Boolean6 { get; set; }
        public bool? Boolean7 { get; set; }
        public bool? Boolean8 { get; set; }
        public bool? Boolean9 { get; set; }
        public bool? Boolean10 { get; set; }
    }

    /// <summary>
    /// Class GridFilter: GridFilter.cs
    /// </summary>
    public class GridFilter
    {
        /// <summary>
        /// The ColumnID
        /// </summary>
        public string ColumnID { get; set; }
        /// <summary>
        /// The FilterGrouping
        /// </summary>
        public IGrouping<string, DashboardSectionGridView> FilterGrouping { get; set; }
        /// <summary>
        /// The Filter
        /// </summary>
        public string Filter
        {
            // Read-only with no storage of its own; it always follows the current FilterGrouping.
            get
            {
                // FilterGrouping must be set before Filter is read, or this throws
                // NullReferenceException. The value is the group key, so it is null when the group
                // was formed from a null key.
                return FilterGrouping.Key;
            }
        }

        /// <summary>
        /// The SelectedIndex
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
    }
}

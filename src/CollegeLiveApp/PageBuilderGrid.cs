/*
 * Pairs a grid's column definitions with its row data and a flag for multiple students in the
 * filter.
 */
namespace CollegeLiveApp
{
    public class PageBuilderGrid
    { 
       public List<GridColumn> GridColumns { get; set; }
       public List<DashboardSectionGridView> DashboardSectionGridView { get; set; }

        public bool HasMultipleStudentsInFilter { get; set; }
    }
}

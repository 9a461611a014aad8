/*
 * Describes one menu entry as MenuBuilder deserializes it from the page-menu API, plus a
 * template-required result paired with a message. MenuBuilder uses the parent, grandparent and
 * level fields to nest tiles, the colour, border and radius fields to style them, and the ID,
 * dashboard and URL fields to decide what a tap opens.
 */
namespace CollegeLiveApp
{
    public class PageMenuView : baseView
    {
        #region Columns

        public int PageMenuID { get; set; }
        public int PageTypeID { get; set; }
        public string PageMenuName { get; set; }
        public string PageMenuDescription { get; set; }
        public string SearchTags { get; set; }
        public int PageMenuOrder { get; set; }
        public bool PageMenuEnabled { get; set; }
        /// <summary>
        /// Null for top-level items; MenuBuilder keeps only items whose parent or grandparent
        /// equals the selected ID.
        /// </summary>
        public int? PageMenuParentID { get; set; }
        public string PageMenuParentName { get; set; }
        public int? PageMenuGrandParentID { get; set; }
        public string PageMenuGrandParentName { get; set; }
        public int PageMenuLevel { get; set; }
        /// <summary>
        /// A hex string given to Color.FromArgb; TextColour and BorderColour may be empty and then
        /// get defaults, but this one is always parsed.
        /// </summary>
        public string PageMenuColour { get; set; }
        public int? DashboardID { get; set; }
        public int? AcademicYearID { get; set; }
        public bool LoginRequired { get; set; }
        public byte[] PageMenuIcon { get; set; }
        public string PageMenuURL { get; set; }
        public string TextColour { get; set; }
        public string BorderColour { get; set; }
        public int BorderWidth { get; set; }
        public int CornerRadiusTopLeft { get; set; }
        public int CornerRadiusTopRight { get; set; }
        public int CornerRadiusBottomLeft { get; set; }
        public int CornerRadiusBottomRight { get; set; }
        public string PermissionGroupID { get; set; }
        public string PermissionGroupName { get; set; }

        /// <summary>
        /// Defaults to true, so a child tile shows under its parent unless the data sets this to
        /// false.
        /// </summary>
        public bool DisplayUnderParent { get; set; } = true;

        public string PageMenuColourExisting { get; set; }
        public string PageMenuColourExistingName { get; set; }



        #endregion
    }

   
   public class TemplateRequiredCheck
    {
        public SELDEVEX.PageBuilderEnum.TemplateRequired TemplateRequired { get; set; }
        public string Message { get; set; }

    }
}

/*
 * Holds cached template definitions and rows of editable section data. CacheTemplateView packs a
 * template's settings into TemplateValueData as fields separated by '~'. Each accessor splits the
 * whole string again and reads one position, from 1 to 14, and none of them reads position 0. A
 * string with too few fields throws IndexOutOfRangeException, and a non-numeric field throws in
 * int.Parse. EditableSectionView is a flat row of sixty text inputs alongside student, group,
 * course and organisation codes.
 */
using static SELDEVEX.PageBuilderEnum;

namespace CollegeLiveApp
{
    public class CacheTemplateView : baseView
    {
        public int TemplateID { get; set; }
        public string ItemCode { get; set; }
        public string TemplateValueData { get; set; }

        /// <summary>
        /// Position 1, which needs at least two fields.
        /// </summary>
        public string TemplateLabel()
        {
            return TemplateValueData.Split('~')[1];
        }
        /// <summary>
        /// The marker &amp;***&amp; in position 2 stands for no text and is returned as an empty
        /// string.
        /// </summary>
        public string TemplateGuideText()
        {
            string returnText = TemplateValueData.Split('~')[2];
            if (returnText == "&***&")
            {
                return string.Empty;
            }

            return returnText;

        }
        /// <summary>
        /// Position 3, with the same &amp;***&amp; rule as the guide text.
        /// </summary>
        public string TemplateDefaultText()
        {
            string returnText = TemplateValueData.Split('~')[3];
            if (returnText == "&***&")
            {
                return string.Empty;
            }
            return returnText;
        }
        /// <summary>
        /// Position 4 equal to "1"; TemplateCanView reads the same field and gives the same result.
        /// </summary>
        public bool TemplateCurrentUserCanView()
        {
            return TemplateValueData.Split('~')[4] == "1";
        }
        /// <summary>
        /// True when the view-ownership field at position 11 contains the character 2 anywhere:
        /// "1,2" gives true and "1" gives false.
        /// </summary>
        public bool TemplateCanViewAction()
        {
            return StaffOwnershipCanView().Contains("2");
        }
        public bool TemplateCanView()
        {
            return TemplateValueData.Split('~')[4] == "1";
        }
        /// <summary>
        /// Applies the same test as TemplateCanViewAction, but to the edit-ownership field at
        /// position 12.
        /// </summary>
        public bool TemplateCanEditAction()
        {
            return StaffOwnershipCanEdit().Contains("2");
        }
        public bool TemplateCanEdit()
        {

            return TemplateValueData.Split('~')[5] == "1";

        }
        /// <summary>
        /// Parses position 6; an empty field throws FormatException.
        /// </summary>
        public int? TemplateListID()
        {
            return int.Parse(TemplateValueData.Split('~')[6]);
        }
        /// <summary>
        /// Raises the height at position 7 to at least 40: 25 becomes 40, while 120 stays 120.
        /// </summary>
        public int TemplateHeight()
        {
            int Height = int.Parse(TemplateValueData.Split('~')[7]);
            if (Height < 40)
            {
                Height = 40;
            }
            return Height;
        }
        public int TemplateWidth()
        {
            return int.Parse(TemplateValueData.Split('~')[8]);

        }
        public bool TemplateAtLeastOnePermissionGroupCanView()
        {

            return TemplateValueData.Split('~')[9] == "1";

        }
        /// <summary>
        /// Enum.Parse accepts either a member name or its number as text, and throws when neither
        /// matches.
        /// </summary>
        public SELDEVEX.PageBuilderEnum.PageControlType TemplateControlType()
        {

            return (SELDEVEX.PageBuilderEnum.PageControlType)Enum.Parse(typeof(PageControlType), TemplateValueData.Split('~')[10]);

        }
        public string StaffOwnershipCanView()
        {

            return TemplateValueData.Split('~')[11];

        }
        public string StaffOwnershipCanEdit()
        {

            return TemplateValueData.Split('~')[12];

        }
        /// <summary>
        /// Parses position 13 as an integer.
        /// </summary>
        public int TemplateItemID()
        {

            return int.Parse(TemplateValueData.Split('~')[13]);

        }
        /// <summary>
        /// Returns position 14 exactly as stored.
        /// </summary>
        public string SQLColumnName()
        {

            return TemplateValueData.Split('~')[14];

        }

        

    }

    /// <summary>
    /// A flat record of generic Input1 to Input60 text slots beside the template, student, course
    /// and organisation fields; no slot is typed or checked here.
    /// </summary>
    public class EditableSectionView : baseView
    {
        public int ID { get; set; }
        public int AcademicYearID { get; set; }
        public int StudentID { get; set; }
        public string Input1 { get; set; }
        public string Input2 { get; set; }
        public string Input3 { get; set; }
        public string Input4 { get; set; }
        public string Input5 { get; set; }
        public string Input6 { get; set; }
        public string Input7 { get; set; }
        public string Input8 { get; set; }
        public string Input9 { get; set; }
        public string Input10 { get; set; }
        public string Input11 { get; set; }
        public string Input12 { get; set; }
        public string Input13 { get; set; }
        public string Input14 { get; set; }
        public string Input15 { get; set; }
        public string Input16 { get; set; }
        public string Input17 { get; set; }
        public string Input18 { get; set; }
        public string Input19 { get; set; }
        public string Input20 { get; set; }
        public string Input21 { get; set; }
        public string Input22 { get; set; }
        public string Input23 { get; set; }
        public string Input24 { get; set; }
        public string Input25 { get; set; }
        public string Input26 { get; set; }
        public string Input27 { get; set; }
        public string Input28 { get; set; }
        public string Input29 { get; set; }
        public string Input30 { get; set; }
        public string Input31 { get; set; }
        public string Input32 { get; set; }
        public string Input33 { get; set; }
        public string Input34 { get; set; }
        public string Input35 { get; set; }
        public string Input36 { get; set; }
        public string Input37 { get; set; }
        public string Input38 { get; set; }
        public string Input39 { get; set; }
        public string Input40 { get; set; }
        public string Input41 { get; set; }
        public string Input42 { get; set; }
        public string Input43 { get; set; }
        public string Input44 { get; set; }
        public string Input45 { get; set; }
        public string Input46 { get; set; }
        public string Input47 { get; set; }
        public string Input48 { get; set; }
        public string Input49 { get; set; }
        public string Input50 { get; set; }
        public string Input51 { get; set; }
        public string Input52 { get; set; }
        public string Input53 { get; set; }
        public string Input54 { get; set; }
        public string Input55 { get; set; }
        public string Input56 { get; set; }
        public string Input57 { get; set; }
        public string Input58 { get; set; }
        public string Input59 { get; set; }
        public string Input60 { get; set; }
        public int TemplateID { get; set; }
        public string StudentRef { get; set; }
        public string Surname { get; set; }
        public string Forenames { get; set; }
        public string GroupCode { get; set; }
        public string CourseCode { get; set; }
        public string OrgStructure1Code { get; set; }
        public string OrgStructure2Code { get; set; }
        public string OrgStructure3Code { get; set; }
        public string OrgStructure4Code { get; set; }
        public int RecordCount { get; set; }
     
    }
}

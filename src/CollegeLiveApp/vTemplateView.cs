/*
 * Holds one template's settings as plain properties: IDs with their names, visibility and
 * observation options, and flags. It does not derive from baseView and has no validation
 * attributes. Its only non-default starting value is Enabled, which begins true through a backing
 * field.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CollegeLiveApp
{
    public class vTemplateView
    {
        public int TemplateID { get; set; }
        public int AcademicYearID { get; set; }
        public String AcademicYearCode { get; set; }
        public String TemplateName { get; set; }
        public int TemplateTypeID { get; set; }
        public String TemplateTypeName { get; set; }
        public Boolean DefaultTemplate { get; set; }
        public Boolean Fixed { get; set; }
        /// <summary>
        /// Inside this class, the simple name System now refers to this bool. Any member added here
        /// must write global::System to reach the namespace, although the using directive still
        /// supplies names like Int32.
        /// </summary>
        public Boolean System { get; set; }
        public Nullable<Int32> MasterSOWID { get; set; }
        public String MasterSOWName { get; set; }
        public String MasterSOWAcademicYearCode { get; set; }
        public Nullable<Int32> TemplateStudentVisibilityID { get; set; }
        public String TemplateStudentVisibilityCode { get; set; }
        public String TemplateStudentVisibilityName { get; set; }
        public Nullable<int> ObservationEvidenceID { get; set; }
        public String ObservationEvidenceName { get; set; }
        public String ObservationEvidenceDisplayText { get; set; }
        public Nullable<int> ObservationGradeSchemeID { get; set; }
        public String ObservationGradeSchemeName { get; set; }
        public Nullable<Int32> ObservationGradeAutomationCalculationID { get; set; }
        public String ObservationGradeAutomationCalculationOperator { get; set; }
        public Nullable<Int32> ObservationTeacherVisibilityID { get; set; }
        public String ObservationTeacherVisibilityName { get; set; }
        public Nullable<Int32> ObservationOrgStructureManagerVisibilityID { get; set; }
        public String ObservationOrgStructureManagerVisibilityName { get; set; }
        public Nullable<Int32> ValidationPeriodID { get; set; }
        public String ValidationPeriodName { get; set; }
        /// <summary>
        /// The backing field starts true, so a new template is enabled unless a value is set.
        /// DefaultTemplate, Fixed and the other bools start false, and the accessors add no logic.
        /// </summary>
        private Boolean _Enabled = true;
        public Boolean Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }
        public String TableName { get; set; }
        public Boolean AllowMultipleRecords { get; set; }
        /// <summary>
        /// CopyFromTemplateID is nullable, and CopyFromTemplateName is a separate string that this
        /// class does not look up.
        /// </summary>
        public Nullable<Int32> CopyFromTemplateID { get; set; }
        public String CopyFromTemplateName { get; set; }
        public Nullable<Int32> ActionCategoryID { get; set; }
        public String ActionCategoryName { get; set; }
    }
}

/*
 * Describes one academic year by ID, code and description with two flags, and reports that it
 * carries neither created nor last-modified audit columns.
 */
namespace CollegeLiveApp
{
    public class AcademicYearView : baseView
    {
        public int AcademicYearID { get; set; }
        public string AcademicYearCode { get; set; }
        public string AcademicYearDescription { get; set; }
        public bool CanAddTemporaryCourse { get; set; }
        public bool Enabled { get; set; }
        public override bool HasCreatedColumns { get => false; }
        public override bool HasLastModifiedColumns { get => false; }
    }
}

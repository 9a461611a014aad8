/*
 * Holds one student's user link for an academic year, with DataAnnotations length and required
 * rules, and overrides HasLastModifiedColumns to return false.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CollegeLiveApp
{
    public class vStudentUserView : baseView
    {
        /// <summary>
        /// Required on the non-nullable ints and on StudentEnabled always passes, since these
        /// cannot be null; only the Required string members can fail.
        /// </summary>
        [Required]
        public int StudentUserID { get; set; }
        [Required]
        public int StudentID { get; set; }
        [Required]
        public Int32 UserID { get; set; }
        [StringLength(24)]
        [Required]
        public String UserName { get; set; }
        public String UserFullName { get; set; }
        [Required]
        public Int32 AcademicYearID { get; set; }
        [StringLength(5)]
        [Required]
        public String AcademicYearCode { get; set; }
        [StringLength(12)]
        [Required]
        public String StudentRef { get; set; }
        [StringLength(100)]
        [Required]
        public String Forenames { get; set; }
        [StringLength(100)]
        [Required]
        public String Surname { get; set; }
        /// <summary>
        /// 201 equals the two 100-character limits on Forenames and Surname plus one character.
        /// </summary>
        [StringLength(201)]
        [Required]
        public String StudentFullName { get; set; }
        [StringLength(100)]
        public String EmailAddress { get; set; }
        public Nullable<DateTime> DateOfBirth { get; set; }
        [Required]
        public Boolean StudentEnabled { get; set; }
        public Nullable<Int32> PermissionGroupTypeID { get; set; }
        [StringLength(50)]
        [Required]
        public String PermissionGroupTypeName { get; set; }
        public Nullable<DateTime> LastAppContactDate { get; set; }
        public override Boolean HasLastModifiedColumns
        {
            get { return false; }
        }
    }
}

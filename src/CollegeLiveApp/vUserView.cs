/*
 * Holds one user account along with password-change and password-add inputs, all checked by
 * DataAnnotations. Compare ties each confirm field to its new-password field. The Required marks
 * decide which fields must be filled when the whole object is validated.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CollegeLiveApp
{
    public class vUserView
    {
        [Required]
        public int UserID { get; set; }
        [StringLength(50)]
        [Required]
        public String UserName { get; set; }
        [StringLength(24)]
        public String Title { get; set; }
        [StringLength(100)]
        [Required]
        public String Forenames { get; set; }
        [StringLength(100)]
        [Required]
        public String Surname { get; set; }
        [StringLength(100)]
        [Required]
        [EmailAddress]
        public String EmailAddress { get; set; }
        [StringLength(15)]
        public String MobileTelephone { get; set; }
        [StringLength(15)]
        public String MobileTelephoneFormatted { get; set; }
        [Required]
        public Boolean Enabled { get; set; }
        [StringLength(500)]
        public String Password { get; set; }
        public int PermissionGroupTypeID { get; set; }
        [StringLength(50)]
        [Required]
        public String PermissionGroupTypeName { get; set; }
        public DateTime? PasswordSentDate { get; set; }
        public Int32? StaffID { get; set; }
        public String StaffCode { get; set; }
        /// <summary>
        /// int.MaxValue as the limit means StudentRef has no practical length check.
        /// </summary>
        [StringLength(int.MaxValue)]
        public String StudentRef { get; set; }
        public Boolean IsStaff { get; set; }
        /// <summary>
        /// NewPasswordEdit, CurrentPassword and ConfirmPasswordEdit are all Required. Validating a
        /// whole vUserView therefore fails unless all three hold 8 to 255 characters, even when no
        /// password is being changed.
        /// </summary>
        [DataType(DataType.Password)]
        [StringLength(255, MinimumLength = 8)]
        [Required]
        public String NewPasswordEdit { get; set; }
        [DataType(DataType.Password)]
        [StringLength(255, MinimumLength = 8)]
        [Required]
        public String CurrentPassword { get; set; }
        [Compare("NewPasswordEdit")]
        [DataType(DataType.Password)]
        [StringLength(255, MinimumLength = 8)]
        [Required]

        public String ConfirmPasswordEdit { get; set; }

        /// <summary>
        /// The add pair has no Required, and StringLength and Compare both pass on null, so both
        /// may be left empty. Once set, each needs 8 to 255 characters, and ConfirmPasswordAdd must
        /// equal NewPasswordAdd.
        /// </summary>
        [DataType(DataType.Password)]
        [StringLength(255, MinimumLength = 8)]
        public String NewPasswordAdd { get; set; }

        [Compare("NewPasswordAdd")]
        [DataType(DataType.Password)]
        [StringLength(255, MinimumLength = 8)]
        public String ConfirmPasswordAdd { get; set; }


        /// <summary>
        /// Because StudentID is nullable, this Required can fail and show the given message, unlike
        /// the Required on OptInMarketing, which always passes.
        /// </summary>
        [Required(ErrorMessage = "The Student field is required")]
        public Nullable<int> StudentID { get; set; }
        public String StudentFullName { get; set; }
        public int CountOfLogins { get; set; }
        public Nullable<DateTime> LastLogin { get; set; }
        public Nullable<Int32> PermissionGroupID { get; set; }
        public String PermissionGroupName { get; set; }
        public Nullable<DateTime> LastAppContactDate { get; set; }
        [StringLength(10)]
        public String AppType { get; set; }
        public Nullable<Int32> DefaultHomepageProductID { get; set; }
        public String DefaultHomepageProductCode { get; set; }
        public String DefaultHomepageProductName { get; set; }
        [Required]
        public bool OptInMarketing { get; set; }
    }
}

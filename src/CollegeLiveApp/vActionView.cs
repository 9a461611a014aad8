/*
 * Holds one action as a flat set of auto-properties with no logic of its own. Most IDs sit next to
 * the code, name or full-name strings that describe them. Nothing here computes or checks one
 * property from another, so an ID and its name, or DueDate and DueDateInThePast, agree only if
 * whatever fills the object sets both. Value-type properties read 0, false or DateTime.MinValue
 * when unset, and ApplyPreSave is the only bool that starts as true.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CollegeLiveApp
{
    public class vActionView : baseView
    {
        /// <summary>
        /// AcademicYearID is nullable while ActionID is a plain int, so an unset academic year
        /// reads as null but an unset action ID reads as 0.
        /// </summary>
        public Nullable<int> AcademicYearID { get; set; }
        public String AcademicYearCode { get; set; }
        public int ActionID { get; set; }
        /// <summary>
        /// ActionForStaffID and ActionForStudentID are both nullable, and each has its own title,
        /// forenames, surname and full-name strings. StudentOrStaffFullName is a separate stored
        /// string that this class never builds from either group.
        /// </summary>
        public Nullable<int> ActionForStaffID { get; set; }
        public String ActionFrom {get; set; }
        public String ActionForStaffTitle { get; set; }
        public String ActionForStaffForenames { get; set; }
        public String ActionForStaffSurname { get; set; }
        public String ActionForStaffFullName { get; set; }
        public Nullable<int> CreatedByUserID { get; set; }
        public String CreatedByUserTitle { get; set; }
        public String CreatedByUserForenames { get; set; }
        public String CreatedByUserSurname { get; set; }
        public String CreatedByUserFullName { get; set; }
        public Nullable<int> ActionForStudentID { get; set; }
        public String StudentTitle { get; set; }
        public String StudentForenames { get; set; }
        public String StudentSurname { get; set; }
        public String StudentFullName { get; set; }
        public String StudentOrStaffFullName { get; set; }
        public String StudentRef { get; set; }
        public String EmailAddress { get; set; }
        /// <summary>
        /// StudentEnabled is a plain bool, so an action with no ActionForStudentID still reads
        /// false here rather than null.
        /// </summary>
        public Boolean StudentEnabled { get; set; }
        public String ActionTitle { get; set; }
        public String ActionDescription { get; set; }
        public int ActionTypeID { get; set; }
        public Boolean ShowActionTag { get; set; }
        /// <summary>
        /// Unlike the other IDs, ActionTagListValueID is typed as a string, so it must be parsed
        /// before it can be compared or used as a number.
        /// </summary>
        public String ActionTagListValueID { get; set; }
        public String ActionTagListValue { get; set; }
        public String ActionTypeName { get; set; }
        /// <summary>
        /// TemplateID and ActionTypeID are non-nullable, so a missing value reads 0, while
        /// ActionCategoryID below reads null.
        /// </summary>
        public int TemplateID { get; set; }
        public Nullable<int> ActionCategoryID { get; set; }
        public String ActionCategoryName { get; set; }
        public Boolean AllowEmail { get; set; }
        public Boolean AllowNotification { get; set; }
        public Boolean ShowActionHours { get; set; }
        public Boolean ShowActionProgress { get; set; }
        /// <summary>
        /// This class keeps no rule tying SendEmail or SendNotification to AllowEmail or
        /// AllowNotification, so a send flag can be true while the matching allow flag is false.
        /// </summary>
        public Boolean SendEmail { get; set; }
        public Boolean SendNotification { get; set; }
        public Boolean Reviewed { get; set; }
        public Nullable<int> CreatedLessonPlanID { get; set; }
        public Nullable<int> CourseID { get; set; }
        public String CourseCode { get; set; }
        public String CourseName { get; set; }
        public Nullable<int> GroupID { get; set; }
        public String GroupCode { get; set; }
        public String GroupName { get; set; }
        public Nullable<int> GradeElementID { get; set; }
        public String ElementCode { get; set; }
        public String ElementName { get; set; }
        public String TutorialCode { get; set; }
        public String TutorialName { get; set; }
        /// <summary>
        /// SOWID, LessonSetNumber, LessonSetID and CreatedLessonNumber are non-nullable and read 0
        /// when absent, whereas CreatedLessonPlanID above reads null.
        /// </summary>
        public int SOWID { get; set; }
        public String SOWName { get; set; }
        public int LessonSetNumber { get; set; }
        public int LessonSetID { get; set; }
        public int CreatedLessonNumber { get; set; }
        /// <summary>
        /// CreatedLessonDate is non-nullable and reads DateTime.MinValue when unset, while
        /// CreatedLessonDateTime is nullable and reads null.
        /// </summary>
        public System.DateTime CreatedLessonDate { get; set; }
        public Nullable<System.DateTime> CreatedLessonDateTime { get; set; }
        public Nullable<int> DueLessonPlanID { get; set; }
        public Nullable<int> DueLessonNumber { get; set; }
        public Nullable<System.DateTime> DueLessonDate { get; set; }
        public Nullable<System.DateTime> DueessonDateTime { get; set; }
        /// <summary>
        /// DueDateInThePast is a stored flag, not worked out from DueDate and the clock. Its value
        /// stays as set even after the due date passes.
        /// </summary>
        public bool DueDateInThePast { get; set; }
        public bool VisibleToStudent { get; set; }
        public Nullable<int> CreatedObservationID { get; set; }
        /// <summary>
        /// StartDate, DueDate and EndDate are each nullable, and nothing here enforces any order
        /// between them.
        /// </summary>
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> DueDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public Nullable<int> OwnerStaffID { get; set; }
        public String OwnerStaffTitle { get; set; }
        public String OwnerStaffForenames { get; set; }
        public String OwnerStaffSurname { get; set; }
        public String OwnerStaffFullName { get; set; }
        public Nullable<int> ActionStageID { get; set; }
        public String ActionStageName { get; set; }
        public String ActionStageDescription { get; set; }
        public String ActionStageColour { get; set; }
        /// <summary>
        /// ActionCompletionID is a plain int that reads 0 when unset, unlike ActionStageID and
        /// ActionOutcomeID, which read null.
        /// </summary>
        public int ActionCompletionID { get; set; }
        public String ActionCompletionName { get; set; }
        public Nullable<int> ActionOutcomeID { get; set; }
        public String ActionOutcomeName { get; set; }
        /// <summary>
        /// ActionProgress and ActionHours are nullable decimals, independent of the
        /// ShowActionProgress and ShowActionHours flags.
        /// </summary>
        public Nullable<decimal> ActionProgress { get; set; }
        public Nullable<decimal> ActionHours { get; set; }
        /// <summary>
        /// The statistic fields are separate nullable ints, and StatisticPositiveRate is not
        /// computed from the others. For example, with StatisticPositive 3 and StatisticCount 4,
        /// the rate stays null until something sets it.
        /// </summary>
        public Nullable<int> StatisticPositive { get; set; }
        public Nullable<int> StatisticNegative { get; set; }
        public Nullable<int> StatisticCount { get; set; }
        public Nullable<int> StatisticPositiveRate { get; set; }
        public Boolean IsCopiedToNextYear { get; set; }
        public Nullable<int> OrgStructureID { get; set; }
        public String OrgStructureCode { get; set; }
        public String OrgStructureName { get; set; }
        /// <summary>
        /// Levels 0 and 1 are non-nullable Int32, so a missing one reads 0, while levels 2 to 4 are
        /// nullable and read null. Each of the five levels, 0 to 4, has its own ID, Code, Name and
        /// StaffID.
        /// </summary>
        public Int32 OrgStructure0ID { get; set; }
        public Int32 OrgStructure1ID { get; set; }
        public Nullable<int> OrgStructure2ID { get; set; }
        public Nullable<int> OrgStructure3ID { get; set; }
        public Nullable<int> OrgStructure4ID { get; set; }
        public String OrgStructure0Code { get; set; }
        public String OrgStructure1Code { get; set; }
        public String OrgStructure2Code { get; set; }
        public String OrgStructure3Code { get; set; }
        public String OrgStructure4Code { get; set; }
        public String OrgStructure0Name { get; set; }
        public String OrgStructure1Name { get; set; }
        public String OrgStructure2Name { get; set; }
        public String OrgStructure3Name { get; set; }
        public String OrgStructure4Name { get; set; }
        public Nullable<Int32> OrgStructure0StaffID { get; set; }
        public Nullable<Int32> OrgStructure1StaffID { get; set; }
        public Nullable<Int32> OrgStructure2StaffID { get; set; }
        public Nullable<Int32> OrgStructure3StaffID { get; set; }
        public Nullable<Int32> OrgStructure4StaffID { get; set; }
        /// <summary>
        /// These are sixty string slots, twenty in each of the A, B and C series. This class gives
        /// them no type or meaning, so code that reads or writes them must agree on what each index
        /// holds.
        /// </summary>
        public String ActionTabA1 { get; set; }
        public String ActionTabA2 { get; set; }
        public String ActionTabA3 { get; set; }
        public String ActionTabA4 { get; set; }
        public String ActionTabA5 { get; set; }
        public String ActionTabA6 { get; set; }
        public String ActionTabA7 { get; set; }
        public String ActionTabA8 { get; set; }
        public String ActionTabA9 { get; set; }
        public String ActionTabA10 { get; set; }
        public String ActionTabA11 { get; set; }
        public String ActionTabA12 { get; set; }
        public String ActionTabA13 { get; set; }
        public String ActionTabA14 { get; set; }
        public String ActionTabA15 { get; set; }
        public String ActionTabA16 { get; set; }
        public String ActionTabA17 { get; set; }
        public String ActionTabA18 { get; set; }
        public String ActionTabA19 { get; set; }
        public String ActionTabA20 { get; set; }
        public String ActionTabB1 { get; set; }
        public String ActionTabB2 { get; set; }
        public String ActionTabB3 { get; set; }
        public String ActionTabB4 { get; set; }
        public String ActionTabB5 { get; set; }
        public String ActionTabB6 { get; set; }
        public String ActionTabB7 { get; set; }
        public String ActionTabB8 { get; set; }
        public String ActionTabB9 { get; set; }
        public String ActionTabB10 { get; set; }
        public String ActionTabB11 { get; set; }
        public String ActionTabB12 { get; set; }
        public String ActionTabB13 { get; set; }
        public String ActionTabB14 { get; set; }
        public String ActionTabB15 { get; set; }
        public String ActionTabB16 { get; set; }
        public String ActionTabB17 { get; set; }
        public String ActionTabB18 { get; set; }
        public String ActionTabB19 { get; set; }
        public String ActionTabB20 { get; set; }
        public String ActionTabC1 { get; set; }
        public String ActionTabC2 { get; set; }
        public String ActionTabC3 { get; set; }
        public String ActionTabC4 { get; set; }
        public String ActionTabC5 { get; set; }
        public String ActionTabC6 { get; set; }
        public String ActionTabC7 { get; set; }
        public String ActionTabC8 { get; set; }
        public String ActionTabC9 { get; set; }
        public String ActionTabC10 { get; set; }
        public String ActionTabC11 { get; set; }
        public String ActionTabC12 { get; set; }
        public String ActionTabC13 { get; set; }
        public String ActionTabC14 { get; set; }
        public String ActionTabC15 { get; set; }
        public String ActionTabC16 { get; set; }
        public String ActionTabC17 { get; set; }
        public String ActionTabC18 { get; set; }
        public String ActionTabC19 { get; set; }
        public String ActionTabC20 { get; set; }
        /// <summary>
        /// CreatedProductID is non-nullable and reads 0 when unset.
        /// </summary>
        public int CreatedProductID { get; set; }
        public String ActionFor { get; set; }
        public String DueLessonPlanDescription { get; set; }
        public String CreatedLessonPlanDescription { get; set; }
        /// <summary>
        /// DueLessonDateTime is non-nullable and separate from the nullable DueessonDateTime above.
        /// Setting one leaves the other unchanged, and this one reads DateTime.MinValue when unset.
        /// </summary>
        public DateTime DueLessonDateTime { get; set; }
        public Boolean IsViewed { get; set; }
        public Boolean IsFlagged { get; set; }
        /// <summary>
        /// CountOfComments is a stored number and is not tied to any collection in this class.
        /// </summary>
        public Int32 CountOfComments { get; set; }
        /// <summary>
        /// ActionDescriptionTruncated and ActionTitleWithStudentOrStaffFullName are stored strings.
        /// They are not recomputed when ActionDescription, ActionTitle or the name fields change.
        /// </summary>
        public String ActionDescriptionTruncated { get; set; }
        public String ActionTitleWithStudentOrStaffFullName { get; set; }
        public Boolean HasTemplateMode { get; set; }
        /// <summary>
        /// AnonymiseAction is only a flag; nothing in this class blanks the name fields when it is
        /// true.
        /// </summary>
        public Boolean AnonymiseAction { get; set; }
        public String GridID { get; set; }
        public string WarningMessage { get; set; }

        /// <summary>
        /// The initializer makes every new instance start with this true. A serializer that builds
        /// the object with the default constructor and finds no value for this member leaves it
        /// true.
        /// </summary>
        public Boolean ApplyPreSave { get; set; } = true;
    }
}

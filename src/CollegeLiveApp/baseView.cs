/*
 * Base for the view records. It gives each derived record a shallow Clone, two audit-column flags
 * that default to true and can be overridden, created and modified audit values, and table and
 * column name settings. It also adds empty virtual hooks around add, edit and delete, which
 * derived records can override.
 */
namespace CollegeLiveApp
{
    public class baseView() : ICloneable
    {
        #region Methods

        // Implementation of Clone (Cloneable Interface)
        public object Clone()
        {
            // MemberwiseClone copies fields one level deep, so arrays and other references are
            // shared; a cloned PageMenuView shares its PageMenuIcon bytes with the original.
            return this.MemberwiseClone();
        }
        #endregion

        #region variables
        private bool _HasCreatedColumns = true;
        private bool _HasLastModifiedColumns = true;
        #endregion
        #region Virtual Properties
        /// <summary>
        /// Virtual so that a record can fix the value; AcademicYearView overrides it with a getter
        /// that returns false.
        /// </summary>
        public virtual bool HasCreatedColumns
        {
            get
            {
                return _HasCreatedColumns;
            }
            set
            {
                _HasCreatedColumns = value;
            }
        }
        public virtual bool HasLastModifiedColumns
        {
            get
            {
                return _HasLastModifiedColumns;
            }
            set
            {
                _HasLastModifiedColumns = value;
            }
        }
        public string? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string? LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public virtual bool ShouldAudit { get; set; }
        public virtual String SaveTableName { get; set; }
        public virtual String DescriptionLookupTableName { get; set; }
        public virtual String DataLookupTableName { get; set; }
        public virtual String DescriptionColumnName { get; set; }
        public virtual String? ParentTableName { get; set; }
        public virtual String? ParentColumnName { get; set; }
        public String RecordSelectorDescription { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Empty here; derived records override only the hooks they need.
        /// </summary>
        public virtual void PreAddNew()
        {
        }
        public virtual void PostAddNew()
        {
        }
        public virtual void PreEdit()
        {
        }
        public virtual void PostEdit()
        {
        }
        public virtual void PreDelete()
        {
        }
        public virtual void PostDelete()
        {
        }
        


        #endregion


    }
}

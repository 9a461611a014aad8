/*
 * Holds the data for one shown message: its text, its type, a record ID and whether it sits at the
 * top or the bottom.
 */
namespace CollegeLiveApp
{
    public class MessageViewer
    {

        #region Enums
        public enum messageType
        {
            success = 0,
            warning = 1,
            danger = 2,
            info = 3,
        }
        public enum Position
        {
            bottom = 0,
            top = 1,
        }
        #endregion
        #region Properties
        public string MessageText { get; set; }
        public messageType MessageType { get; set; }
        public int RecordID { get; set; }
        /// <summary>
        /// The backing field is set with no checks, so the position defaults to bottom (0).
        /// </summary>
        private Position _MessagePosition;
        public Position MessagePosition
        {
            get { return _MessagePosition; }
            set
            {
                _MessagePosition = value;
            }
        }
        #endregion


    }
}

/*
 * Holds one reply option value: its ID, its option ID, name, text and an enabled flag, with no
 * base class or logic.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace CollegeLiveApp
{
    public class vNotificationReplyOptionValueView
    {
        public int NotificationReplyOptionValueID { get; set; }
        public int NotificationReplyOptionID { get; set; }

        public String NotificationReplyOptionName { get; set; }
        public String NotificationReplyOptionText { get; set; }
        public Boolean NotificationReplyOptionValueEnabled { get; set; }
    }
}

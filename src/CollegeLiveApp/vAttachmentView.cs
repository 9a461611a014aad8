/*
 * Holds one attachment: its description, file name and full content as a byte array, along with
 * TableName and ForeignKeyID, a link ID and a temporary GUID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CollegeLiveApp
{
    public class vAttachmentView : baseView
    {

        public int AttachmentID { get; set; }
        public String TableName { get; set; }
        public int ForeignKeyID { get; set; }
        public String AttachmentDescription { get; set; }
        public String FileName { get; set; }
        /// <summary>
        /// The whole file content is kept in memory in this array, which is null until set.
        /// </summary>
        public Byte[] AttachmentDocument { get; set; }
        public Nullable<int> LinkAttachmentID { get; set; }
        public Nullable<Guid> TemporaryGUID { get; set; }
        public String DescriptionWithFileName { get; set; }
        public String DownloadAttachmentName { get; set; }
        public Boolean DownloadAttachmentVisible { get; set; }
        public Boolean IsFile { get; set; }
    }
}

/*
 * Holds one notification and its reply options and display settings, mostly as plain
 * auto-properties. The one piece of behaviour is the creator image. GetCreatedByStaffImageSource
 * builds an ImageSource from CreatedByStaffPhoto, or else from the theme logo read through
 * SecureStorageHelper. CreatedByStaffPhotoImageSource wraps that async call so the image can be
 * read synchronously. HasLastModifiedColumns always returns false.
 */
using SELDEVEX;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;

namespace CollegeLiveApp
{
    public class vNotificationView : baseView
    {

        public int NotificationID { get; set; }
        public int AcademicYearID { get; set; }
        public String AcademicYearCode { get; set; }
        public Nullable<Int32> CreatedByUserID { get; set; }
        public Nullable<Int32> CreatedByStaffID { get; set; }

        public int FromMessageCreator {  get; set; }
        public String CreatedByUserName { get; set; }
        public String CreatedByUserForenames { get; set; }
        public String CreatedByUserSurname { get; set; }
        public String CreatedByUserFullName { get; set; }

        /// <summary>
        /// A photo alone is not enough: when CreatedByUserID is null, the logo is used even if this
        /// array holds bytes.
        /// </summary>
        public Byte[] CreatedByStaffPhoto { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this property, so serializing a notification neither runs the
        /// lookup nor tries to write an ImageSource. Each read calls the method again and builds a
        /// new ImageSource, because no result is cached.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ImageSource CreatedByStaffPhotoImageSource
        {
            // The async lookup runs on the thread pool and is waited on there, so the wait never
            // holds the thread that its awaits resume on.
            get => Task.Run(GetCreatedByStaffImageSource).Result;
        }

        /// <summary>
        /// Both branches pass FromStream a factory rather than a stream, so a fresh MemoryStream
        /// over the bytes is created each time the image is loaded.
        /// </summary>
        public async Task<ImageSource> GetCreatedByStaffImageSource()
        {
            // A creating user with no stored photo gets the theme logo too.
            if (CreatedByUserID.HasValue && CreatedByStaffPhoto != null)
            {
                // The factory reads CreatedByStaffPhoto when it runs, not when this method
                // returns, so changing that property later changes what an ImageSource already
                // returned will load.
                return ImageSource.FromStream(() => new MemoryStream(CreatedByStaffPhoto));
            }
            else
            {
                // If the storage read returns null, the MemoryStream constructor throws
                // ArgumentNullException only when the image is loaded, not at this line.
                byte[] byteLogo = await SecureStorageHelper.GetThemeNotificationLiveLogo();

                return ImageSource.FromStream(() => new MemoryStream(byteLogo));
            }
        }


        public int ForUserID { get; set; }
        public String ForUserName { get; set; }
        public String ForUserForenames { get; set; }
        public String ForUserSurname { get; set; }
        public String ForUserFullName { get; set; }
        public int ForUserPermissionGroupTypeID { get; set; }
        public String ForUserPermissionGroupTypeName { get; set; }
        public Nullable<System.DateTime> SentDate { get; set; }
        public String NotificationTitle { get; set; }
        public String NotificationText { get; set; }
        public int MessageStatusID { get; set; }
        public String SentErrorMessage { get; set; }
        public String MessageStatusName { get; set; }
        /// <summary>
        /// The sent, received, opened and replied flags are stored independently. HasNotOpened
        /// below is also stored, not derived from HasOpened, so the two can disagree if only one is
        /// set.
        /// </summary>
        public Boolean HasSent { get; set; }
        public Boolean HasReceived { get; set; }
        public Boolean HasOpened { get; set; }
        public Boolean HasReplied { get; set; }
        public Boolean CanSendReplyText { get; set; }
        public Boolean CanSendAttachment { get; set; }
        public String ReplyText { get; set; }
        public Nullable<System.DateTime> ReplyDate { get; set; }
        public Nullable<int> NotificationReplyOptionID { get; set; }
        public String NotificationReplyOptionName { get; set; }
        public Nullable<int> NotificationReplyOptionValueID { get; set; }
        public String NotificationReplyOptionText { get; set; }
        public bool ForUserInstalledApp { get; set; }
        public DateTime? ForUserLastAppContactDate { get; set; }

        /// <summary>
        /// None of the Show and CanSend flags is derived from another in this class; each holds
        /// only what it was given.
        /// </summary>
        public Boolean ReplyTextShow { get; set; }
        public Boolean CanSendReplyOption { get; set; }
        public Boolean ReplyOptionShow { get; set; }
        public Boolean CanSendReply { get; set; }
        public Boolean ReplyShow { get; set; }


        public String UpdateKey1 { get; set; }
        public String UpdateKey2 { get; set; }
        public String UpdateKey3 { get; set; }

        public Nullable<int> OrgStructureID { get; set; }
        public Guid NotificationGroupIdentifier { get; set; }
        public String OrgStructureCode { get; set; }
        public String OrgStructureName { get; set; }
        /// <summary>
        /// Here all five OrgStructure IDs are nullable, unlike vActionView, where levels 0 and 1
        /// are plain ints.
        /// </summary>
        public Nullable<Int32> OrgStructure0ID { get; set; }
        public Nullable<Int32> OrgStructure1ID { get; set; }
        public Nullable<Int32> OrgStructure2ID { get; set; }
        public Nullable<Int32> OrgStructure3ID { get; set; }
        public Nullable<Int32> OrgStructure4ID { get; set; }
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

        public Boolean HasNotOpened { get; set; }
        public Boolean HasShowMore { get; set; }

        public int NewNotificationHeightRequest { get; set; }

        public Boolean ShowMoreShow { get; set; }


        /// <summary>
        /// The list is null until assigned. SelectedNotificationReplyOptionValue is a separate
        /// reference: nothing checks that it belongs to this list or keeps
        /// NotificationReplyOptionValueID in step with it.
        /// </summary>
        public List<vNotificationReplyOptionValueView> NotificationReplyOptionValues { get; set; }

        public vNotificationReplyOptionValueView SelectedNotificationReplyOptionValue { get; set; }

        public String NotificationAge { get; set; }

        /// <summary>
        /// CountOfAttachment is nullable and independent of HasDownloads, DownloadShow and
        /// DownloadText.
        /// </summary>
        public Nullable<int> CountOfAttachment { get; set; }

        public Boolean DownloadShow { get; set; }

        public String DownloadText { get; set; }

        public Boolean HasDownloads { get; set; }

        public String NotificationTextPlain { get; set; }


        public double NotificationTitleWidth { get; set; }

        /// <summary>
        /// PrimaryColour and TertiaryColour are Microsoft.Maui.Graphics.Color objects, which are
        /// null until set.
        /// </summary>
        public Color PrimaryColour {  get; set; }

        public Color TertiaryColour {  get; set; }

        /// <summary>
        /// Returns false for every instance, whatever data it holds.
        /// </summary>
        public override Boolean HasLastModifiedColumns
        {
            get { return false; }
        }
    }
}

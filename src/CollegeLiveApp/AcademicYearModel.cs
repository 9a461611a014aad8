/*
 * Loads the academic years and the students for the account from the web API, then preselects one
 * of each from values held in secure storage. Initialise must be awaited before the lists or
 * selections are read. A failed request gives an empty list rather than null. When no academic
 * year code is stored, the current year's code from CodeLibrary is used instead.
 */
using Newtonsoft.Json;
using SELDEVEX;
using System.Net.Http.Headers;

namespace CollegeLiveApp
{
    public class AcademicYearModel
    {
        public List<AcademicYearView> AcademicYears { get; set; }

        public AcademicYearView SelectedAcademicYear { get; set; }

        public List<vStudentUserView> StudentUsers { get; set; }

        public vStudentUserView SelectedStudentUser { get; set; }


        /// <summary>
        /// Stays false unless the student request succeeds with more than one student.
        /// </summary>
        public bool ShowStudentUser { get; set; } = false;


        public AcademicYearModel()
        {
        }

        public async Task Initialise()
        {
            HttpResponseMessage Response = await WebAPIRequestHelper.GetRequestAsync("Account", "GetAcademicYears", null, true);
            if (Response.IsSuccessStatusCode)
            {
                AcademicYears = JsonConvert.DeserializeObject<List<AcademicYearView>>(await Response.Content.ReadAsStringAsync());
            }
            else
            {
                AcademicYears = new List<AcademicYearView>();
            }

            string AcademicYearCode = await SecureStorageHelper.GetAcademicYearCode();
            if(string.IsNullOrEmpty(AcademicYearCode))
            {
               // FirstOrDefault leaves SelectedAcademicYear null when no returned year matches the
               // code.
               SelectedAcademicYear = AcademicYears.Where(a => a.AcademicYearCode == CodeLibrary.GetCurrentAcademicYearCode()).FirstOrDefault();
            }
            else
            {
                SelectedAcademicYear = AcademicYears.Where(a => a.AcademicYearCode == AcademicYearCode).FirstOrDefault();
            }

            Response = await WebAPIRequestHelper.GetRequestAsync("Account", "GetStudents", null, true);
            if (Response.IsSuccessStatusCode)
            {
                string json = await Response.Content.ReadAsStringAsync();
                StudentUsers = JsonConvert.DeserializeObject<List<vStudentUserView>>(json);
                // A single student gives 1 > 1, which is false, so the student choice stays
                // hidden.
                ShowStudentUser = StudentUsers.Count() > 1;
            }
            else
            {
                // ShowStudentUser keeps its false default on this path.
                StudentUsers = new List<vStudentUserView>();
            }

            string StudentRef = await SecureStorageHelper.GetStudentRef();
            // With no stored reference, SelectedStudentUser stays null; an unmatched reference
            // also leaves it null.
            if (!string.IsNullOrEmpty(StudentRef))
            {
                SelectedStudentUser = StudentUsers.Where(a => a.StudentRef == StudentRef).FirstOrDefault();
            }

        }


    }
}

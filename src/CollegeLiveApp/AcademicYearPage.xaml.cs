/*
 * Lets the user choose an academic year and, where the model allows, a student, then saves both
 * choices to secure storage. The constructor starts loading the model without waiting, and the
 * button handler writes the picker selections before replacing the app's main page.
 */
using SELDEVEX;

namespace CollegeLiveApp;

public partial class AcademicYearPage : PageLayout
{
    public AcademicYearPage()
    {
        InitializeComponent();

        // BindDropdownLists is async void, so the constructor returns and the theme is applied
        // before the model has finished loading.
        BindDropdownLists();
        SetThemeExtra();
    }

    public async void BindDropdownLists()
    {
        // Model
        AcademicYearModel AcademicYearModel = new();

        await AcademicYearModel.Initialise();

        // The pickers have no data to bind to until Initialise completes and this context is set.
        BindingContext = AcademicYearModel;

        LabelStudentUser.IsVisible = AcademicYearModel.ShowStudentUser;
        FrameStudentUser.IsVisible = AcademicYearModel.ShowStudentUser;
    }

    void SetThemeExtra()
    {
        // Blocks until the stored tertiary colour string is read, then parses it as an ARGB hex
        // value.
        btnUpdateAcademicYear.BackgroundColor = Color.FromArgb(Task.Run(async () => await SecureStorageHelper.GetThemeTertiaryColourNL()).Result);
    }

    void BtnUpdateAcademicYear_Clicked(object sender, EventArgs e)
    {
        AcademicYearView selectedAcademicYear = (AcademicYearView)PickerAcademicYear.SelectedItem;

        // Picking the current year, or no year at all, stores an empty code and ID 0 rather than
        // that year, so the choice is cleared as described.
        if (selectedAcademicYear == null || selectedAcademicYear.AcademicYearCode == CodeLibrary.GetCurrentAcademicYearCode())
        {
            SecureStorageHelper.SetAcademicYearCode(string.Empty);
            SecureStorageHelper.SetAcademicYearID(0);
        }
        else
        {
            SecureStorageHelper.SetAcademicYearCode(selectedAcademicYear.AcademicYearCode);
            SecureStorageHelper.SetAcademicYearID(selectedAcademicYear.AcademicYearID);
        }

        vStudentUserView selectStudentUser = (vStudentUserView)PickerStudentUser.SelectedItem;

        // A student with no reference clears both the reference and the full name, the same as
        // having no selection.
        if (selectStudentUser == null || selectStudentUser.StudentRef == null)
        {
            SecureStorageHelper.SetStudentRef(string.Empty);
            SecureStorageHelper.SetStudentFullName(string.Empty);
        }
        else
        {
            SecureStorageHelper.SetStudentRef(selectStudentUser.StudentRef);
            SecureStorageHelper.SetStudentFullName(selectStudentUser.StudentFullName);
        }

        // The main page is rebuilt only after every storage write above has been issued.
        Application.Current.MainPage = new MainPage(string.Empty);
    }
}

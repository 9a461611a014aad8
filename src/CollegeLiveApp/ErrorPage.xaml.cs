namespace CollegeLiveApp;

public partial class ErrorPage : PageLayout
{
    public ErrorPage()
    {
        InitializeComponent();

        // MainActivity.LogUnhandledException keeps only the latest error in Fatal.log.
        string FilePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Fatal.log");
        lblLastError.Text = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "There is no error to show.";
    }
}

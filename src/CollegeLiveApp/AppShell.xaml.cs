/*
 * Builds the shell from its XAML markup and adds no behaviour.
 */
namespace CollegeLiveApp
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}

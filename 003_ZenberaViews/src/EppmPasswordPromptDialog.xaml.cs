using System.Windows;

namespace Zenbera.Views
{
    /// <summary>
    /// Dialog for prompting the user to enter an EPPM password.
    /// </summary>
    public partial class EppmPasswordPromptDialog : Window
    {
        private string _connectionName;

        /// <summary>
        /// Gets the entered password.
        /// </summary>
        public string Password => PasswordBox.Password;

        /// <summary>
        /// Gets or sets the connection name to display in the prompt.
        /// </summary>
        public string ConnectionName
        {
            get => _connectionName;
            set
            {
                _connectionName = value;
                UpdatePromptLabel();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EppmPasswordPromptDialog"/> class.
        /// </summary>
        public EppmPasswordPromptDialog()
        {
            InitializeComponent();
            // Focus waits for Loaded because the box cannot take focus before the window is shown.
            Loaded += (s, e) => PasswordBox.Focus();
        }

        private void UpdatePromptLabel()
        {
            if (string.IsNullOrEmpty(_connectionName))
                PromptLabel.Text = "Enter password:";
            else
                PromptLabel.Text = $"Enter password for \"{_connectionName}\":";
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // OK stays disabled while the box is empty, so the default Enter key cannot confirm an
            // empty password.
            OkButton.IsEnabled = !string.IsNullOrEmpty(PasswordBox.Password);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // True makes ShowDialog return true, which tells the caller to read Password. Setting
            // DialogResult throws unless the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

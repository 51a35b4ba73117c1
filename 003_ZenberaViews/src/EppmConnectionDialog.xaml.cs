using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views
{
    /// <summary>
    /// Dialog for entering EPPM connection details (host URL, database, username, password).
    /// </summary>
    public partial class EppmConnectionDialog : Window
    {
        /// <summary>
        /// Gets the entered host URL.
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Gets the entered database name.
        /// </summary>
        public string Database { get; private set; }

        /// <summary>
        /// Gets the entered username.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Gets the entered password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EppmConnectionDialog"/> class.
        /// </summary>
        public EppmConnectionDialog()
        {
            InitializeComponent();
            UpdateHostPlaceholderVisibility();
        }

        /// <summary>
        /// Initializes a new instance with pre-filled values.
        /// </summary>
        /// <param name="host">Pre-filled host URL.</param>
        /// <param name="database">Pre-filled database name.</param>
        /// <param name="username">Pre-filled username.</param>
        /// <param name="errorMessage">Error message to display.</param>
        public EppmConnectionDialog(string host, string database, string username, string errorMessage)
        {
            InitializeComponent();
            HostTextBox.Text = host;
            DatabaseTextBox.Text = database;
            UsernameTextBox.Text = username;

            // A null or empty message leaves the status line hidden.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowError(errorMessage);
            }
            // Assigning a non-empty host already raises TextChanged; this call also covers a null
            // or empty host.
            UpdateHostPlaceholderVisibility();
        }

        private void HostTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateHostPlaceholderVisibility();
        }

        private void UpdateHostPlaceholderVisibility()
        {
            // Whitespace-only text hides the placeholder, though Connect still rejects it as
            // blank.
            HostPlaceholder.Visibility = string.IsNullOrEmpty(HostTextBox.Text) 
                ? Visibility.Visible 
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Fields are checked in order; the first blank one sets the status text and keeps the
        /// dialog open with nothing saved.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate inputs
            if (string.IsNullOrWhiteSpace(HostTextBox.Text))
            {
                ShowError("Please enter a host URL.");
                return;
            }

            if (string.IsNullOrWhiteSpace(DatabaseTextBox.Text))
            {
                ShowError("Please enter a database name.");
                return;
            }

            if (string.IsNullOrWhiteSpace(UsernameTextBox.Text))
            {
                ShowError("Please enter a username.");
                return;
            }

            if (string.IsNullOrWhiteSpace(PasswordBox.Password))
            {
                ShowError("Please enter a password.");
                return;
            }

            // Normalize host URL
            var host = HostTextBox.Text.Trim();
            if (!host.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) &&
                !host.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                host = "https://" + host;
            }

            // Save values
            Host = host;
            // The properties are set only on a valid Connect; after Cancel they stay null.
            Database = DatabaseTextBox.Text.Trim();
            Username = UsernameTextBox.Text.Trim();
            // The password is not trimmed, so surrounding spaces stay part of it.
            Password = PasswordBox.Password;

            // Setting DialogResult only works on a window opened with ShowDialog, which then
            // returns true.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ShowError(string message)
        {
            StatusMessage.Text = message;
            StatusMessage.Visibility = Visibility.Visible;
        }
    }
}

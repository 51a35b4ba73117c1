using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views
{
    /// <summary>
    /// Dialog for entering EPPM password.
    /// </summary>
    public partial class EppmPasswordDialog : Window
    {
        /// <summary>
        /// Gets the entered password.
        /// </summary>
        public string Password => PasswordBox.Password;

        /// <summary>
        /// Result indicating the user's action.
        /// </summary>
        public enum DialogResultType
        {
            /// <summary>Connected successfully with authentication.</summary>
            Connected,
            /// <summary>User chose to skip EPPM connection.</summary>
            Skipped,
            /// <summary>User cancelled the dialog.</summary>
            Cancelled
        }

        /// <summary>
        /// Gets the result type of the dialog.
        /// </summary>
        public DialogResultType Result { get; private set; } = DialogResultType.Cancelled;

        /// <summary>
        /// Initializes a new instance of the <see cref="EppmPasswordDialog"/> class.
        /// </summary>
        /// <param name="host">The EPPM host URL to display.</param>
        /// <param name="database">The database name to display.</param>
        /// <param name="username">The username to display.</param>
        public EppmPasswordDialog(string host, string database, string username)
        {
            InitializeComponent();
            HostLabel.Text = host;
            DatabaseLabel.Text = database;
            UsernameLabel.Text = username;
            PasswordBox.Focus();
        }

        /// <summary>
        /// Initializes a new instance with an error message displayed.
        /// </summary>
        /// <param name="host">The EPPM host URL to display.</param>
        /// <param name="database">The database name to display.</param>
        /// <param name="username">The username to display.</param>
        /// <param name="errorMessage">The error message to display.</param>
        public EppmPasswordDialog(string host, string database, string username, string errorMessage) : this(host, database, username)
        {
            // The chained constructor has already filled the labels; a null or empty message
            // leaves the status line hidden.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                StatusMessage.Text = errorMessage;
                StatusMessage.Visibility = Visibility.Visible;
            }
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input is rejected, but the accepted password is returned untrimmed
            // by Password.
            if (string.IsNullOrWhiteSpace(PasswordBox.Password))
            {
                StatusMessage.Text = "Password cannot be empty.";
                StatusMessage.Visibility = Visibility.Visible;
                return;
            }

            // Connected only records that a non-blank password was entered; no connection is made
            // here.
            Result = DialogResultType.Connected;
            DialogResult = true;
            Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            Result = DialogResultType.Skipped;
            // Skip and Cancel both set DialogResult false, so ShowDialog returns false for either;
            // callers must read Result to tell them apart.
            DialogResult = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the title bar skips this handler, leaving Result at its default,
            // Cancelled, so both report the same.
            Result = DialogResultType.Cancelled;
            DialogResult = false;
            Close();
        }
    }
}

/*
 * A WPF user control that displays an activity and exposes three dependency properties, Screen,
 * IconMode and SuccessorType. Each property's static change callback casts the sender back to this
 * control and forwards to an instance handler. Those handlers set panel visibility or the
 * relationship label. Clicking the code or name raises Activate, and a single shared command
 * copies a string parameter to the clipboard. WPF does not call the callbacks for default values,
 * so the handlers run only after a property is set to a value that differs from its current one.
 */
using Zenbera.Shared;
using Drarotro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for ActivityViewControl.xaml
    /// </summary>
    public partial class ActivityViewControl : UserControl
    {
        /// <summary>
        /// Registered under the name "Screen" with default Screen.Blank; onScreenChanged runs only
        /// when the effective value actually changes, so the default alone never triggers it.
        /// </summary>
        public static readonly DependencyProperty screenProperty = DependencyProperty.Register("Screen", typeof(Screen), typeof(ActivityViewControl), new FrameworkPropertyMetadata(Screen.Blank, onScreenChanged));

        public Screen Screen
        {
            get
            {
                return (Screen)GetValue(screenProperty);

            }
            set
            {
                SetValue(screenProperty, value);
            }
        }

        /// <summary>
        /// this event will be raised when the user clicks the name or code of the 
        /// activity, signifying that they truly want to open the activity for editing (activating).
        /// 
        /// </summary>
        public event EventHandler Activate;

        /// <summary>
        /// Property metadata requires a static callback. The cast holds because the property is
        /// registered with ActivityViewControl as owner type, and the call hands off to the
        /// instance handler of the same name.
        /// </summary>
        private static void onScreenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ActivityViewControl control = (ActivityViewControl)sender;

            control.onScreenChanged();
        }

        /// <summary>
        /// The default IconMode.SuccessorIcon is one for which the instance handler hides both
        /// panels. Because defaults fire no callback, that hiding only happens when the mode is set
        /// back to SuccessorIcon from another value.
        /// </summary>
        public static readonly DependencyProperty iconModeProperty = DependencyProperty.Register("IconMode", typeof(IconMode), typeof(ActivityViewControl), new FrameworkPropertyMetadata(IconMode.SuccessorIcon, onIconModeChanged));

        public IconMode IconMode
        {
            get
            {
                return (IconMode)GetValue(iconModeProperty);

            }
            set
            {
                SetValue(iconModeProperty, value);
            }
        }

        private static void onIconModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ActivityViewControl control = (ActivityViewControl)sender;

            control.onIconModeChanged();
        }

        /// <summary>
        /// Defaults to RelationshipType.None, which the instance handler maps to an empty label.
        /// </summary>
        public static readonly DependencyProperty successorTypeProperty = DependencyProperty.Register("SuccessorType", typeof(RelationshipType), typeof(ActivityViewControl), new FrameworkPropertyMetadata(RelationshipType.None, onSuccessorTypeChanged));

        public RelationshipType SuccessorType
        {
            get
            {
                return (RelationshipType)GetValue(successorTypeProperty);

            }
            set
            {
                SetValue(successorTypeProperty, value);
            }
        }

        private static void onSuccessorTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ActivityViewControl control = (ActivityViewControl)sender;

            control.onSuccessorTypeChanged();
        }

        /// <summary>
        /// we will use a command to copy the code or name into the clipboard
        /// </summary>
        private class CopyTextCmd : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// A null or non-string parameter is ignored, so binding the command parameter to
            /// anything other than text does nothing.
            /// </summary>
            public void Execute(object parameter)
            {
                string text = parameter as string;
                if (text != null)
                {
                    Clipboard.SetText(text);
                }
            }
        }

        /// <summary>
        /// One static instance serves every control, which works because the command holds no
        /// per-control state.
        /// </summary>
        static ICommand copyTextCommand = new CopyTextCmd();
        public ICommand CopyTextCommand
        {
            get { return copyTextCommand; }
        }

        public ActivityViewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the comment area takes no layout space on any screen
        /// other than Network.
        /// </summary>
        private void onScreenChanged()
        {
            if (Screen == Screen.Network)
            {
                //
                // show comment only for network screen
                //
                CommentStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                CommentStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hidden keeps a panel's layout space reserved, so switching modes does not shift
        /// neighbouring content. The two successor modes differ only in the continuation line:
        /// SuccessorContinuation shows it and SuccessorRelationship collapses it.
        /// </summary>
        private void onIconModeChanged()
        {

            switch (IconMode)
            {
                case IconMode.SuccessorIcon:

                    SuccessorPanel.Visibility = Visibility.Hidden;
                    IconPanel.Visibility = Visibility.Hidden;
                    break;

                case IconMode.Icon:

                    SuccessorPanel.Visibility = Visibility.Hidden;
                    IconPanel.Visibility = Visibility.Visible;
                    break;

                case IconMode.SuccessorContinuation:

                    ContinutionLine.Visibility = Visibility.Visible;
                    SuccessorPanel.Visibility = Visibility.Visible;
                    IconPanel.Visibility = Visibility.Visible;
                    break;

                case IconMode.SuccessorRelationship:

                    ContinutionLine.Visibility = Visibility.Collapsed;
                    SuccessorPanel.Visibility = Visibility.Visible;
                    IconPanel.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Maps each relationship type to a two-letter label, for example StartStart gives "SS".
        /// None and any value not listed clear the text.
        /// </summary>
        private void onSuccessorTypeChanged()
        {
            switch (SuccessorType)
            {
                case RelationshipType.None:
                    RelTypeTextBlock.Text = "";
                    break;
                case RelationshipType.StartStart:
                    RelTypeTextBlock.Text = "SS";
                    break;
                case RelationshipType.FinishFinish:
                    RelTypeTextBlock.Text = "FF";
                    break;
                case RelationshipType.StartFinish:
                    RelTypeTextBlock.Text = "SF";
                    break;
                default:
                    RelTypeTextBlock.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Clicks on the code and on the name raise the same Activate event with empty arguments.
        /// The null-conditional call skips raising it when no handler is attached.
        /// </summary>
        private void Code_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Activate?.Invoke(this, EventArgs.Empty);
        }

        private void Name_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Activate?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * A user control for one row of a revision sort order: a text block reads "Sort by" or "then by",
 * a combo box picks a key from Keys, and a hyperlink toggles between ascending and descending.
 * Four dependency properties drive the row, and each change callback forwards to an instance
 * method that updates the matching child control. SelectedKeyIndex and the combo box selection are
 * synced both ways, and updateLock stops a write from one side echoing back into the other.
 */
using System.Windows;
using System.Windows.Controls;
using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
///   Interaction logic for RevisionSortKeyRow.xaml
/// </summary>
public partial class RevisionSortKeyRow : System.Windows.Controls.UserControl
{
    #region Dependency properties

    public bool IsPrimaryRow
    {
        get { return (bool)GetValue(isPrimaryRowProperty); }
        set { SetValue(isPrimaryRowProperty, value); }
    }

    private static void onIsPrimaryRowChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((RevisionSortKeyRow)sender).onIsPrimaryRowChanged();
    }

    /// <summary>
    /// The default is false, so a row reads "then by" until it is marked as the primary row.
    /// </summary>
    public static readonly DependencyProperty isPrimaryRowProperty =
        DependencyProperty.Register(nameof(IsPrimaryRow), typeof(bool), typeof(RevisionSortKeyRow),
            new FrameworkPropertyMetadata(false, onIsPrimaryRowChanged));

    public System.Collections.IEnumerable Keys
    {
        get => (System.Collections.IEnumerable)GetValue(keysProperty);
        set => SetValue(keysProperty, value);
    }

    private static void onKeysChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((RevisionSortKeyRow)sender).onKeysChanged();
    }

    public static readonly DependencyProperty keysProperty =
        DependencyProperty.Register(nameof(Keys), typeof(System.Collections.IEnumerable), typeof(RevisionSortKeyRow),
            new FrameworkPropertyMetadata(null, onKeysChanged));
    
    public int    SelectedKeyIndex
    {
        get => (int)GetValue(selectedKeyIndexProperty);
        set => SetValue(selectedKeyIndexProperty, value);
    }

    private static void onSelectedKeyIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((RevisionSortKeyRow)sender).onSelectedKeyIndexChanged();
    }

    /// <summary>
    /// The default of -1 matches a combo box with no selection.
    /// </summary>
    public static readonly DependencyProperty selectedKeyIndexProperty =
        DependencyProperty.Register(nameof(SelectedKeyIndex), typeof(int), typeof(RevisionSortKeyRow),
            new FrameworkPropertyMetadata(-1, onSelectedKeyIndexChanged));

    public bool    IsAscending
    {
        get => (bool)GetValue(isAscendingProperty);
        set => SetValue(isAscendingProperty, value);
    }

    private static void onIsAscendingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((RevisionSortKeyRow)sender).onIsAscendingChanged();
    }

    public static readonly DependencyProperty isAscendingProperty =
        DependencyProperty.Register(nameof(IsAscending), typeof(bool), typeof(RevisionSortKeyRow),
            new FrameworkPropertyMetadata(true, onIsAscendingChanged));

    #endregion

    #region Construction and Loading

    public RevisionSortKeyRow()
    {
        InitializeComponent();

        // Registration defaults do not raise the change callbacks, so the label and link text are
        // set explicitly here. Keys and SelectedKeyIndex need no such call because their defaults
        // of null and -1 match the combo box's empty starting state.
        onIsPrimaryRowChanged();
        onIsAscendingChanged();
    }


    #endregion

    void onIsPrimaryRowChanged()
    {
        this.TextBlock.Text = this.IsPrimaryRow ? "Sort by" : "then by";
    }

    void onKeysChanged()
    {
        this.ComboBox.ItemsSource = Keys;
    }

    void onSelectedKeyIndexChanged()
    {
        // This skips the write to the combo box while ComboBox_SelectionChanged is setting
        // SelectedKeyIndex, so the two setters do not re-enter each other.
        if (this.updateLock)
            return;

        updateLock = true;
        try
        {
            this.ComboBox.SelectedIndex = SelectedKeyIndex;
        }
        finally
        {
            updateLock = false;
        }
    }

    void onIsAscendingChanged()
    {
        // The inline is replaced rather than appended, so the link always shows exactly one word.
        this.Hyperlink.Inlines.Clear();
        this.Hyperlink.Inlines.Add(this.IsAscending ? "ascending" : "descending");
    }

    #region Event Handlers

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        // Flipping the property fires onIsAscendingChanged, which rewrites the link text.
        this.IsAscending = !this.IsAscending;
    }

    /// <summary>
    /// This is true only while one side of the SelectedKeyIndex and combo box pair is being written
    /// from the other.
    /// </summary>
    bool updateLock = false;

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.updateLock)
            return;

        updateLock = true;
        try
        {
            this.SelectedKeyIndex = this.ComboBox.SelectedIndex;
        }
        finally
        {
            updateLock = false;
        }
    }

    #endregion
}

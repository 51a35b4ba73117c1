/*
 * Gives each grid row a Find and a Select button. Each button is shown or hidden from the view
 * model, and its icon color follows whether the pointer is over this row. Clicks are forwarded to
 * commands on the enclosing grid's data context. On Loaded the control walks up the visual tree to
 * find its row and the grid, then subscribes to the grid rows list's MouseOverRowId. Unloaded
 * drops that subscription. Hover handling and clicks use the row and grid found during Loaded.
 */
using Controls;
using Zenbera.Shared;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Zenbera.Views;

public partial class ActivityDetailsControlNavigationButtons : UserControl
{
    /// <summary>
    /// Each icon has one brush for rows the pointer is not over and one for the hovered row; both
    /// icons are given the same color values.
    /// </summary>
    private readonly Brush findIconUnselectedBrush;
    private readonly Brush findIconSelectedBrush;

    private readonly Brush selectIconUnselectedBrush;
    private readonly Brush selectIconSelectedBrush;
    
    /// <summary>
    /// This is the enclosing grid's rows list, set in Loaded. Its MouseOverRowId is compared with
    /// gridBoxRow.RowId to pick the icon brushes.
    /// </summary>
    private SuperListBox rowsList;

    private SuperGridBox gridBox;

    private SuperGridBoxRow gridBoxRow;

    /// <summary>
    /// The default is null, so the callback first runs when a view model is assigned. Until then
    /// the buttons keep the visibility set in XAML.
    /// </summary>
    public static readonly DependencyProperty viewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(ActivityDetailsControlNavigationButtonsViewModel),
        typeof(ActivityDetailsControlNavigationButtons),
        new FrameworkPropertyMetadata(
            null,
            onViewModelChanged));

    public ActivityDetailsControlNavigationButtonsViewModel ViewModel
    {
        get => (ActivityDetailsControlNavigationButtonsViewModel)GetValue(viewModelProperty);
        set => SetValue(viewModelProperty, value);
    }

    private static void onViewModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
        ((ActivityDetailsControlNavigationButtons)sender).onViewModelChanged();

    public ActivityDetailsControlNavigationButtons()
    {
        InitializeComponent();
        
        findIconUnselectedBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 221, 221, 221));
        findIconSelectedBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 116, 167, 128));
        
        selectIconUnselectedBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 221, 221, 221));
        selectIconSelectedBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 116, 167, 128));

        Loaded += ActivityDetailsControlNavigationButtons_Loaded;
        Unloaded += ActivityDetailsControlNavigationButtons_Unloaded;
        
        // The icons start unselected until the first MouseOverRowId change arrives.
        this.FindIcon.Foreground = findIconUnselectedBrush;
        this.SelectIcon.Foreground = selectIconUnselectedBrush;
    }

    private void ActivityDetailsControlNavigationButtons_Loaded(object sender, RoutedEventArgs e)
    {
        // The walk starts at the parent and stops at the first SuperGridBox. A SuperGridBoxRow met
        // on the way overwrites gridBoxRow, so the outermost row below the grid is kept. For
        // example, with control, then row, then grid, the row is kept and the method returns. If
        // the grid comes before any row, it throws.
        var rowCandidate = VisualTreeHelper.GetParent(this);
        while (rowCandidate != null)
        {
            if (rowCandidate is SuperGridBoxRow row)
            {
                gridBoxRow = row;
            }
            
            if (rowCandidate is SuperGridBox box)
            {
                // Tracking is turned on for the rows list that all rows share, so each instance
                // sets it again.
                box.Rows.TrackMouseOverRowId = true;
                rowsList = box.Rows;
                
                // Subscribes to changes of MouseOverRowId, so every row's buttons recolor whenever
                // the pointer moves to another row. The subscription is replaced on each Loaded and
                // removed on Unloaded.
                var descriptor = DependencyPropertyDescriptor
                    .FromProperty(SuperListBox.mouseOverRowIdProperty, typeof(SuperListBox));
                descriptor.RemoveValueChanged(box.Rows, onMouseOverRowIdChanged);
                descriptor.AddValueChanged(box.Rows, onMouseOverRowIdChanged);
                
                gridBox = box;
                
                if (gridBoxRow == null)
                {
                    throw new Exception("must be a descendent of SuperGridBoxRow");
                }

                return;
            }
            
            rowCandidate = VisualTreeHelper.GetParent(rowCandidate);
        }
        
        // This is reached only when no ancestor is a SuperGridBox.
        throw new Exception("must be a descendent of SuperGridBox");
    }

    private void ActivityDetailsControlNavigationButtons_Unloaded(object sender, RoutedEventArgs e)
    {
        // rowsList stays null if Loaded never reached a grid, so there is nothing to unsubscribe.
        if (rowsList != null)
        {
            DependencyPropertyDescriptor
                .FromProperty(SuperListBox.mouseOverRowIdProperty, typeof(SuperListBox))
                .RemoveValueChanged(rowsList, onMouseOverRowIdChanged);
        }
    }

    private void onViewModelChanged()
    {
        var viewModel = ViewModel;

        if (viewModel == null)
        {
            // Hidden, unlike Collapsed, keeps each button's layout space, so the row does not
            // shift when a button disappears.
            this.FindButton.Visibility = Visibility.Hidden;
            this.SelectButton.Visibility = Visibility.Hidden;
        }
        else
        {
            this.FindButton.Visibility = viewModel.ShowFindButton ? Visibility.Visible : Visibility.Hidden;
            this.SelectButton.Visibility = viewModel.ShowSelectButton ? Visibility.Visible : Visibility.Hidden;
        }
    }

    private void onMouseOverRowIdChanged(object sender, EventArgs args)
    {
        var mouseOverRowId = rowsList.MouseOverRowId;
        var rowId = gridBoxRow.RowId;
        // If the pointer is on the row with RowId 7, only buttons whose row has RowId 7 get the
        // selected brushes. Every other row's buttons fall back to the unselected brushes.
        if (mouseOverRowId == rowId)
        {
            this.FindIcon.Foreground = findIconSelectedBrush;
            this.SelectIcon.Foreground = selectIconSelectedBrush;
        }
        else
        {
            this.FindIcon.Foreground = findIconUnselectedBrush;
            this.SelectIcon.Foreground = selectIconUnselectedBrush;
        }
    }

    private void SelectButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        var args = new SelectActivityArgs(ViewModel.ActivityId)
        {
            FocusOnActivity = true,
        };

        try
        {
            // The command is looked up at run time through dynamic. A null or unsuitable data
            // context, a missing property, a failed cast or an exception from Execute is caught,
            // and the click does nothing.
            dynamic dataContext = gridBox.DataContext;
            var cmd = (ICommand)dataContext.SelectActivityCommand;
            cmd.Execute(args);
        }
        catch
        {
            // do nothing
        }
    }

    private void FindButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        var args = new FindActivityArgs(ViewModel.ActivityId)
        {
            FocusOnActivity = true,
        };

        try
        {
            // This is the same lookup as for Select, but it uses FindActivityCommand with
            // FindActivityArgs.
            dynamic dataContext = gridBox.DataContext;
            var cmd = (ICommand)dataContext.FindActivityCommand;
            cmd.Execute(args);
        }
        catch
        {
            // do nothing
        }
    }
}

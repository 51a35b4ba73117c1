/*
 * Renders one row of a Gantt table as a WPF panel whose cells are pooled visuals, one per column
 * kind, placed by horizontal intervals. AddOrUpdateCells reuses an active cell, pops a hidden one
 * from a per-type stack, or builds a new one, then sets its position and width. UpdateCellContent
 * fills the text and styling. RemoveCells and RemoveAllCells hide visuals and push them back onto
 * the stacks. On Loaded the row walks up the visual tree to find its list item (for depth and
 * collapse state) and the GanttTableControl, and registers itself there. UpdateIsWbsNode and
 * UpdateIsActive only store flags, which are read later by the add and content calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Controls;
using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
/// Represents a row in a <see cref="GanttTableControl"/>.
/// </summary>
public class GanttTableRow : Panel
{
    /// <summary>
    /// Used for the border height and the bar-chart grid height; text cells get MaxHeight 40 - 14 =
    /// 26, which is two lines at LineHeight 13.
    /// </summary>
    private const int RowHeight = 40;
    /// <summary>
    /// Left margin per tree level for the toggle button, e.g. depth 3 gives 3 * 16 = 48 px.
    /// </summary>
    private const double IndentationWidth = 16;

    /// <summary>
    /// Text colour for inactive rows, also used for the WBS prefix run when the row is inactive.
    /// </summary>
    private readonly Brush grayForeground;
    private readonly Brush idPrefixForeground;
    /// <summary>
    /// At most one entry per column kind currently shown. The value's runtime type depends on the
    /// kind: ExpandCollapseTemplate for BarChart, WbsIdTemplate or a plain text block for Id, and a
    /// plain text block for the rest.
    /// </summary>
    private readonly Dictionary<GanttColumnKind, object> activeCells = new();
    /// <summary>
    /// Pools of hidden visuals that remain children of the panel; removal pushes here and adding
    /// pops, so visuals are recreated only when a pool is empty. The string pool is shared by
    /// non-WBS Id cells and every other text column.
    /// </summary>
    private readonly Stack<TextBlockWithToolTipWhenTrimmed> stringCellTemplates = new();
    private readonly Stack<WbsIdTemplate> wbsIdCellTemplates = new();
    private readonly Stack<ExpandCollapseTemplate> expandCollapseTemplates = new();
    /// <summary>
    /// First child of the panel; it draws the row separator and the active or inactive background
    /// across the visible range.
    /// </summary>
    private readonly Border border;

    private bool isWbsNode;
    private bool isActive;
    private GanttTableControl? tableControl;
    /// <summary>
    /// Both stay null until Loaded finds them in the ancestors, so every handler that uses them
    /// checks for null first.
    /// </summary>
    private ISuperListBoxItem? listBoxItem;

    public GanttTableRow()
    {
        // Starts with the same thickness and colour that IsHighlighted restores when set to false.
        this.border = new Border
        {
            Height = RowHeight,
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(204, 204, 204)),
        };

        this.Children.Add(this.border);

        // Ancestors can only be found once the row is in the visual tree, so the lookup waits for
        // Loaded.
        this.Loaded += this.GanttTableRow_Loaded;

        this.grayForeground = BrushCache.GetSolidColorBrush(Color.FromRgb(153, 153, 153));
        this.idPrefixForeground = BrushCache.GetSolidColorBrush(Color.FromRgb(119, 119, 119));
    }

    public int RowId { get; set; }

    /// <summary>
    /// Write-only. True gives a 2 px top and bottom border in an accent colour; false returns to
    /// the 1 px grey bottom line set in the constructor.
    /// </summary>
    public bool IsHighlighted
    {
        set
        {
            if (value)
            {
                this.border.BorderThickness = new Thickness(0, 2, 0, 2);
                this.border.BorderBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(243, 194, 99));
            }
            else
            {
                this.border.BorderThickness = new Thickness(0, 0, 0, 1);
                this.border.BorderBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(204, 204, 204));
            }
        }
    }

    /// <summary>
    /// Only stores the flag. It decides the Id template type at the next AddOrUpdateCells and the
    /// font weight and toggle visibility at the next UpdateCellContent; a cell that is already
    /// active keeps its template type.
    /// </summary>
    public void UpdateIsWbsNode(bool isWbsNode)
    {
        this.isWbsNode = isWbsNode;
    }

    /// <summary>
    /// The background changes at once, but text colours follow only on the next UpdateCellContent
    /// call.
    /// </summary>
    public void UpdateIsActive(bool isActive)
    {
        this.isActive = isActive;

        this.border.Background = isActive ? Brushes.Transparent : BrushCache.GetSolidColorBrush(Color.FromRgb(239, 241, 239));
    }

    /// <summary>
    /// Limits the border to the visible horizontal range. Because ArrangeOverride places every
    /// child at x = 0, the left margin does the positioning: viewport start 120, width 800 gives
    /// margin 120 and width 800.
    /// </summary>
    public void UpdateViewportX(CoordinateInterval viewport)
    {
        this.border.Width = viewport.Width;
        var margin = this.border.Margin;
        this.border.Margin = new Thickness(viewport.Start, margin.Top, margin.Right, margin.Bottom);
    }

    /// <summary>
    /// Content is not set here, so UpdateCellContent must follow for new cells. Kinds not handled
    /// in the switch are skipped without error.
    /// </summary>
    public void AddOrUpdateCells(IReadOnlyCollection<(GanttColumnKind kind, CoordinateInterval interval)> colIntervals)
    {
        foreach (var (kind, interval) in colIntervals)
        {
            switch (kind)
            {
                case GanttColumnKind.BarChart:
                    {
                        // The toggle and the indicator canvas share grid column 0, so they
                        // overlap; the text sits in the star-sized column 1.
                        ExpandCollapseTemplate template;

                        if (this.activeCells.TryGetValue(kind, out var v))
                        {
                            template = (ExpandCollapseTemplate)v;
                        }
                        else
                        {
                            // New visuals are built only when no pooled template is waiting.
                            if (this.expandCollapseTemplates.Count == 0)
                            {
                                var toggleButton = new ToggleButton
                                {
                                    VerticalAlignment = VerticalAlignment.Center,
                                };

                                toggleButton.Click += this.ExpandCollapseTemplate_ToggleButton_Click;

                                Grid.SetColumn(toggleButton, 0);

                                // The canvas has zero size and is right-aligned, so negative
                                // offsets draw its content left of and centred on that anchor
                                // point. The 18 px ellipse at Left -18 ends at the anchor, and Top
                                // -9 centres it vertically.
                                var canvas = new Canvas
                                {
                                    HorizontalAlignment = HorizontalAlignment.Right,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Margin = new Thickness(0, 0, 4, 0),
                                };

                                var ellipse = new Ellipse
                                {
                                    Stroke = Brushes.Gray,
                                    StrokeThickness = 1,
                                    StrokeDashArray = new DoubleCollection { 4, 2 },
                                    Width = 18,
                                    Height = 18,
                                    Fill = Brushes.Transparent,
                                    ToolTip = "At this point in the timeline, this activity is located elsewhere in the WBS; click this icon to jump there.",
                                    Cursor = Cursors.Hand,
                                };

                                var icon = new TextBlock
                                {
                                    Text = "!",
                                    FontSize = 14,
                                    Foreground = Brushes.Black,
                                    FontWeight = FontWeights.Medium,
                                    IsHitTestVisible = false,
                                };

                                ellipse.MouseLeftButtonDown += this.IndicatorEllipse_MouseLeftButtonDown;

                                ToolTipService.SetInitialShowDelay(canvas, 150);
                                // A duration of int.MaxValue keeps the tooltip open for as long as
                                // the pointer stays over the indicator.
                                ToolTipService.SetShowDuration(canvas, int.MaxValue);

                                Canvas.SetLeft(ellipse, -18);
                                Canvas.SetLeft(icon, -11);

                                Canvas.SetTop(ellipse, -9);
                                Canvas.SetTop(icon, -11);

                                canvas.Children.Add(ellipse);
                                canvas.Children.Add(icon);

                                Grid.SetColumn(canvas, 0);

                                var textBlock = new TextBlockWithToolTipWhenTrimmed
                                {
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    TextWrapping = TextWrapping.WrapWithOverflow,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                                    LineHeight = 13
                                };

                                this.initToolTipService(textBlock);

                                Grid.SetColumn(textBlock, 1);

                                // This height is replaced by RowHeight on every pass below.
                                var grid = new Grid
                                {
                                    Height = this.ActualHeight,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                };

                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                grid.Children.Add(toggleButton);
                                grid.Children.Add(canvas);
                                grid.Children.Add(textBlock);

                                // Added to the panel's own children so MeasureOverride and
                                // ArrangeOverride lay it out; after removal it stays a child and
                                // is only hidden.
                                this.Children.Add(grid);

                                template = new(grid, toggleButton, canvas, textBlock);
                            }
                            else
                            {
                                template = this.expandCollapseTemplates.Pop();
                            }
                            // The kind is known to be absent here because TryGetValue failed, so
                            // Add cannot hit a duplicate key.
                            this.activeCells.Add(kind, template);
                        }


                        // Before Loaded the list item is null, so indentation and checked state
                        // keep their old values until a DepthChanged or IsCollapsedChanged event
                        // updates them.
                        if (this.listBoxItem is not null)
                        {
                            template.button.Margin = new Thickness(this.listBoxItem.Depth * IndentationWidth, 0, 0, 0);
                            template.button.IsChecked = this.listBoxItem.IsCollapsed;
                        }

                        // +2 creates a little horiztonal padding between promise/instance connectors
                        // and the bars
                        template.grid.Margin = new Thickness(interval.Start + 2, 0, 0, 0);
                        // With an interval starting at 100 and 300 wide, the grid gets left margin
                        // 102 and width 292, leaving 2 px before the cell and 6 px after it.
                        template.grid.Width = interval.Width - 8;
                        template.grid.Height = RowHeight;

                        template.grid.Visibility = Visibility.Visible;

                        break;
                    }

                // A WBS row gets a WbsIdTemplate so UpdateCellContent can build prefix and id
                // inlines; other rows use a plain string cell. The choice is made only when the
                // cell is first added.
                case GanttColumnKind.Id:
                    {
                        if (this.isWbsNode)
                        {
                            WbsIdTemplate template;

                            if (this.activeCells.TryGetValue(kind, out var v))
                            {
                                template = (WbsIdTemplate)v;
                            }
                            else
                            {
                                if (this.wbsIdCellTemplates.Count == 0)
                                {
                                    var textBlock = new TextBlockWithToolTipWhenTrimmed
                                    {
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                        TextWrapping = TextWrapping.WrapWithOverflow,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                                        LineHeight = 13,
                                        MaxHeight = RowHeight - 14,
                                    };

                                    this.initToolTipService(textBlock);

                                    this.Children.Add(textBlock);

                                    template = new(textBlock);
                                }
                                else
                                {
                                    template = this.wbsIdCellTemplates.Pop();
                                }

                                this.activeCells.Add(kind, template);
                            }

                            // Inset 5 px on the left and 7 px on the right, e.g. an interval at 0
                            // that is 80 wide gives margin 5 and width 68.
                            template.textBlock.Margin = new Thickness(interval.Start + 5, 0, 0, 0);
                            template.textBlock.Width = interval.Width - 5 - 7;
                            template.textBlock.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.addOrUpdateStringCellTemplate(kind, interval, TextAlignment.Left);
                        }

                        break;
                    }

                // Text and duration columns are left-aligned.
                case GanttColumnKind.Description:
                case GanttColumnKind.Duration:
                case GanttColumnKind.OriginalDuration:
                case GanttColumnKind.RemainingDuration:
                    this.addOrUpdateStringCellTemplate(kind, interval, TextAlignment.Left);
                    break;

                // Date columns are right-aligned.
                case GanttColumnKind.EarlyStart:
                case GanttColumnKind.EarlyFinish:
                case GanttColumnKind.LateStart:
                case GanttColumnKind.LateFinish:
                    this.addOrUpdateStringCellTemplate(kind, interval, TextAlignment.Right);
                    break;
            }
        }
    }

    /// <summary>
    /// Asks the table control to find the bar for this RowId; nothing happens before Loaded has set
    /// tableControl.
    /// </summary>
    private void IndicatorEllipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.tableControl?.FindBarWithInactiveBarId(this.RowId);
    }

    /// <summary>
    /// Alignment is set only when a text block is created or popped, because the pool mixes left-
    /// and right-aligned columns; an already active cell keeps its alignment. Insets are 7 px on
    /// each side, so a 100 px interval gives width 86.
    /// </summary>
    private void addOrUpdateStringCellTemplate(GanttColumnKind kind, CoordinateInterval interval, TextAlignment textAlignment)
    {
        TextBlockWithToolTipWhenTrimmed textBlock;

        if (this.activeCells.TryGetValue(kind, out var v))
        {
            textBlock = (TextBlockWithToolTipWhenTrimmed)v;
        }
        else
        {
            if (this.stringCellTemplates.Count == 0)
            {
                textBlock = new TextBlockWithToolTipWhenTrimmed
                {
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextWrapping = TextWrapping.WrapWithOverflow,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    TextAlignment = textAlignment,
                    VerticalAlignment = VerticalAlignment.Center,
                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    LineHeight = 13,
                    MaxHeight = RowHeight - 14,
                };

                this.initToolTipService(textBlock);

                this.Children.Add(textBlock);
            }
            else
            {
                textBlock = this.stringCellTemplates.Pop();
                textBlock.TextAlignment = textAlignment;
            }

            this.activeCells.Add(kind, textBlock);
        }

        textBlock.Margin = new Thickness(interval.Start + 7, 0, 0, 0);
        textBlock.Width = interval.Width - 7 - 7;
        textBlock.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Applied to every text block so trimmed-text tooltips open to the right with a small offset.
    /// </summary>
    private void initToolTipService(TextBlock textBlock)
    {
        ToolTipService.SetInitialShowDelay(textBlock, 400);
        ToolTipService.SetPlacement(textBlock, PlacementMode.Right);
        ToolTipService.SetHorizontalOffset(textBlock, 5);
        ToolTipService.SetVerticalOffset(textBlock, -5);
    }

    /// <summary>
    /// Modifiers pick the scope: Alt means all nodes and wins over Shift, Shift means related
    /// trees, and otherwise only this item. Ctrl sets depth to int.MaxValue, otherwise 0. The
    /// direction comes from the item's IsCollapsed state, not from the button's new IsChecked, and
    /// IsCollapsedChanged then syncs the button back.
    /// </summary>
    private void ExpandCollapseTemplate_ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.listBoxItem is null) return;
        var targets = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)
            ? SuperListBoxExpandCollapseTargets.AllNodes
            : Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                ? SuperListBoxExpandCollapseTargets.RelatedTrees
                : SuperListBoxExpandCollapseTargets.OnlySelf;
        var depth = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? int.MaxValue : 0;

        if (this.listBoxItem.IsCollapsed)
        {
            this.listBoxItem.Expand(targets, depth);
        }
        else
        {
            this.listBoxItem.Collapse(targets, depth);
        }
    }

    /// <summary>
    /// Keeps the toggle in step when the collapse state changes from anywhere, including other
    /// rows' cascaded clicks.
    /// </summary>
    private void ExpandCollapseTemplate_OnIsCollapsedChanged()
    {
        if (this.listBoxItem is not null
            && this.activeCells.TryGetValue(GanttColumnKind.BarChart, out var v)
            && v is ExpandCollapseTemplate template)
        {
            template.button.IsChecked = this.listBoxItem.IsCollapsed;
        }
    }

    /// <summary>
    /// Re-indents the toggle when the item's tree depth changes.
    /// </summary>
    private void ExpandCollapseTemplate_OnDepthChanged()
    {
        if (this.listBoxItem is not null && this.activeCells.TryGetValue(GanttColumnKind.BarChart, out var v)
                && v is ExpandCollapseTemplate template)
        {
            template.button.Margin = new Thickness(this.listBoxItem.Depth * IndentationWidth, 0, 0, 0);
        }
    }

    /// <summary>
    /// Kinds with no active cell are skipped, so duplicate or unknown entries do no harm.
    /// </summary>
    public void RemoveCells(IReadOnlyCollection<GanttColumnKind> cols)
    {
        foreach (var col in cols)
        {
            if (this.activeCells.TryGetValue(col, out var c))
            {
                this.removeCellContent(col, c);
                this.activeCells.Remove(col);
            }
        }
    }

    /// <summary>
    /// The dictionary is cleared only after the loop, because it cannot be changed while it is
    /// being enumerated.
    /// </summary>
    public void RemoveAllCells()
    {
        foreach (var kvp in this.activeCells)
        {
            this.removeCellContent(kvp.Key, kvp.Value);
        }

        this.activeCells.Clear();
    }

    /// <summary>
    /// The visual stays in Children and is only hidden, then pushed to the pool that matches its
    /// runtime type. For Id that type is checked, since either template kind may be active.
    /// </summary>
    private void removeCellContent(GanttColumnKind kind, object cellTemplate)
    {
        switch (kind)
        {
            case GanttColumnKind.BarChart:
                var expandCollapseTemplate = (ExpandCollapseTemplate)cellTemplate;
                expandCollapseTemplate.grid.Visibility = Visibility.Hidden;
                this.expandCollapseTemplates.Push(expandCollapseTemplate);
                break;

            case GanttColumnKind.Id:
                if (cellTemplate is WbsIdTemplate wbsIdTemplate)
                {
                    wbsIdTemplate.textBlock.Visibility = Visibility.Hidden;
                    this.wbsIdCellTemplates.Push(wbsIdTemplate);
                }
                else
                {
                    var idTextBlock = (TextBlockWithToolTipWhenTrimmed)cellTemplate;
                    idTextBlock.Visibility = Visibility.Hidden;
                    this.stringCellTemplates.Push(idTextBlock);
                }
                break;

            case GanttColumnKind.Description:
            case GanttColumnKind.Duration:
            case GanttColumnKind.OriginalDuration:
            case GanttColumnKind.RemainingDuration:
            case GanttColumnKind.EarlyStart:
            case GanttColumnKind.EarlyFinish:
            case GanttColumnKind.LateStart:
            case GanttColumnKind.LateFinish:
                var textBlock = (TextBlockWithToolTipWhenTrimmed)cellTemplate;
                textBlock.Visibility = Visibility.Hidden;
                this.stringCellTemplates.Push(textBlock);
                break;
        }
    }

    /// <summary>
    /// Only fills cells that are already active; other kinds are ignored. data is expected to be a
    /// string, except for a WBS Id cell, which expects a tuple of three strings. flag is used only
    /// by BarChart, to show the relocation indicator.
    /// </summary>
    public void UpdateCellContent(GanttColumnKind col, object data, bool flag)
    {
        if (this.activeCells.TryGetValue(col, out var cellTemplate))
        {
            switch (col)
            {
                case GanttColumnKind.BarChart:
                    {
                        var template = (ExpandCollapseTemplate)cellTemplate;

                        // The toggle appears only on WBS rows; other rows keep its space hidden,
                        // so their text stays aligned.
                        if (this.isWbsNode)
                        {
                            template.button.Visibility = Visibility.Visible;
                            template.textBlock.FontWeight = FontWeights.Medium;
                        }
                        else
                        {
                            template.button.Visibility = Visibility.Hidden;
                            template.textBlock.FontWeight = FontWeights.Normal;
                        }

                        template.indicator.Visibility = flag ? Visibility.Visible : Visibility.Hidden;
                        template.textBlock.Foreground = this.isActive ? Brushes.Black : this.grayForeground;

                        // Anything that is not a string shows as empty text.
                        var text = data as string ?? "";
                        template.textBlock.Text = text;
                        template.textBlock.ToolTip = text;
                        break;
                    }

                case GanttColumnKind.Id:
                    {
                        if (cellTemplate is WbsIdTemplate template)
                        {
                            var textBlock = template.textBlock;
                            textBlock.FontWeight = this.isWbsNode ? FontWeights.Medium : FontWeights.Normal;
                            textBlock.Foreground = this.isActive ? Brushes.Black : this.grayForeground;

                            // Any value that is not three non-null strings clears the text and
                            // tooltip.
                            if (data is (string prefix, string id, string desc)
                                && prefix is not null
                                && id is not null
                                && desc is not null)
                            {
                                textBlock.ToolTip = desc;

                                // An empty prefix shows only desc. Otherwise the inlines are
                                // rebuilt as a coloured prefix run, a zero-width space before the
                                // dot so a line can break there, and the id, with desc kept as the
                                // tooltip. Setting Text first and then clearing Inlines drops the
                                // earlier content.
                                if (prefix == "")
                                {
                                    textBlock.Text = desc;
                                }
                                else
                                {
                                    textBlock.Text = desc;
                                    textBlock.Inlines.Clear();
                                    textBlock.Inlines.Add(new Run(prefix) { Foreground = this.isActive ? this.idPrefixForeground : this.grayForeground });
                                    textBlock.Inlines.Add("\u200B.");
                                    textBlock.Inlines.Add(id);
                                }
                            }
                            else
                            {
                                textBlock.ToolTip = "";
                                textBlock.Text = "";
                            }
                        }
                        else
                        {
                            this.updateStringCellContent(cellTemplate, data);
                        }

                        break;
                    }

                case GanttColumnKind.Description:
                case GanttColumnKind.Duration:
                case GanttColumnKind.OriginalDuration:
                case GanttColumnKind.RemainingDuration:
                case GanttColumnKind.EarlyStart:
                case GanttColumnKind.EarlyFinish:
                case GanttColumnKind.LateStart:
                case GanttColumnKind.LateFinish:
                    this.updateStringCellContent(cellTemplate, data);
                    break;
            }
        }
    }

    /// <summary>
    /// Style is recomputed from the current isWbsNode and isActive on every call, so flag changes
    /// show up here.
    /// </summary>
    private void updateStringCellContent(object cellTemplate, object data)
    {
        var textBlock = (TextBlockWithToolTipWhenTrimmed)cellTemplate;
        textBlock.FontWeight = this.isWbsNode ? FontWeights.Medium : FontWeights.Normal;
        textBlock.Foreground = this.isActive ? Brushes.Black : this.grayForeground;

        var text = data as string ?? "";
        textBlock.Text = text;
        textBlock.ToolTip = text;
    }

    /// <summary>
    /// Every ISuperListBoxItem ancestor below the table control gets handlers, and listBoxItem ends
    /// as the farthest one found. Without a GanttTableControl ancestor this throws; with one, the
    /// row registers through AttachRow.
    /// </summary>
    private void GanttTableRow_Loaded(object sender, RoutedEventArgs e)
    {
        var d = (DependencyObject)sender;

        while (d is not null && d is not GanttTableControl)
        {
            if (d is ISuperListBoxItem d2)
            {
                d2.IsCollapsedChanged += this.ExpandCollapseTemplate_OnIsCollapsedChanged;
                d2.DepthChanged += this.ExpandCollapseTemplate_OnDepthChanged;
                this.listBoxItem = d2;
            }

            d = VisualTreeHelper.GetParent(d);
        }

        if (d is GanttTableControl control)
        {
            this.tableControl = control;
            control.AttachRow(this);
        }
        else
        {
            throw new Exception("couldn't find table control");
        }
    }

    /// <summary>
    /// Children are measured with unbounded width so each reports its fixed Width plus margin. The
    /// panel asks for zero width and the tallest child's height.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var constrainedSize = new Size(double.PositiveInfinity, availableSize.Height);
        var height = 0D;

        foreach (UIElement child in this.InternalChildren)
        {
            child.Measure(constrainedSize);
            height = Math.Max(height, child.DesiredSize.Height);
        }

        return new Size(0, height);
    }

    /// <summary>
    /// Every child is placed at the origin with its desired width and the full row height;
    /// horizontal position comes only from each child's left margin, which is part of DesiredSize.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        foreach (UIElement child in this.InternalChildren)
        {
            child.Arrange(new Rect(0, 0, child.DesiredSize.Width, finalSize.Height));
        }

        return finalSize;
    }

    /// <summary>
    /// Groups the visuals of one cell so the pools and activeCells move them as a single unit.
    /// </summary>
    private record ExpandCollapseTemplate(Grid grid, ToggleButton button, Canvas indicator, TextBlockWithToolTipWhenTrimmed textBlock);
    private record WbsIdTemplate(TextBlockWithToolTipWhenTrimmed textBlock);
}

/*
 * Filters a linked SuperListBox by the text typed into an inner SearchBox, using handles supplied
 * by an ISuperSearchBoxProvider. Each text change refreshes the filter: the provider is asked for
 * matches for the text and the list's current ItemSetId, and the returned handles are turned into
 * item ids and applied with FilterIn. When the list raises ItemSetChanged, one refresh is queued
 * on the dispatcher no matter how many changes arrive before it runs. Each refresh updates
 * HasNoResults and NumberOfHiddenItems, and nothing is filtered unless both Provider and
 * SuperListBox are set.
 */
using Zenbera.Shared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenbera.Views
{
    public partial class SuperSearchBox : UserControl
    {
        public static readonly DependencyProperty superListBoxProperty = DependencyProperty.Register(nameof(SuperListBox), typeof(Controls.SuperListBox), typeof(SuperSearchBox), new FrameworkPropertyMetadata(default(Controls.SuperListBox), onSuperListBoxChanged));
        public Controls.SuperListBox SuperListBox
        {
            get => (Controls.SuperListBox)GetValue(superListBoxProperty);
            set => SetValue(superListBoxProperty, value);
        }

        static void onSuperListBoxChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Any change made after a list is already set throws, even setting it back to null, so
            // the subscription to ItemSetChanged is made only once.
            if (args.OldValue is not null)
                throw new InvalidOperationException("currently the SuperListBox property can only be assigned once");

            (sender as SuperSearchBox).onSuperListBoxChanged(args.OldValue as Controls.SuperListBox);
        }



        public static readonly DependencyProperty providerProperty = DependencyProperty.Register(nameof(Provider), typeof(ISuperSearchBoxProvider), typeof(SuperSearchBox), new FrameworkPropertyMetadata(default(ISuperSearchBoxProvider)));

        public ISuperSearchBoxProvider Provider
        {
            get => (ISuperSearchBoxProvider)GetValue(providerProperty);
            set => SetValue(providerProperty, value);
        }



        public static readonly DependencyProperty HasNoResultsProperty = DependencyProperty.Register(nameof(HasNoResults), typeof(bool), typeof(SuperSearchBox), new FrameworkPropertyMetadata(false));

        public bool HasNoResults
        {
            get => (bool)GetValue(HasNoResultsProperty);
            set => SetValue(HasNoResultsProperty, value);
        }



        /// <summary>
        /// Equals the list's Count minus the matched count, e.g. 50 items with 12 matches gives 38.
        /// </summary>
        public static readonly DependencyProperty numberOfHiddenItemsProperty = DependencyProperty.Register(nameof(NumberOfHiddenItems), typeof(int), typeof(SuperSearchBox), new FrameworkPropertyMetadata(0));

        public int NumberOfHiddenItems
        {
            get => (int)GetValue(numberOfHiddenItemsProperty);
            set => SetValue(numberOfHiddenItemsProperty, value);
        }

        static SuperSearchBox()
        {
            // Lets BorderBrush set on this control reach the inner SearchBox through the instance
            // handler below.
            Control.BorderBrushProperty.OverrideMetadata(typeof(SuperSearchBox), new FrameworkPropertyMetadata(onBorderBrushChanged));
        }
        static void onBorderBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => (sender as SuperSearchBox).onBorderBrushChanged();

        public SuperSearchBox()
         => InitializeComponent();

        void onBorderBrushChanged() => SearchBox.BorderBrush = BorderBrush;

        void onSuperListBoxChanged(Controls.SuperListBox oldValue)
        {
            if (oldValue is not null)
                oldValue.ItemSetChanged -= onSuperListBoxItemSetChanged;

            if (SuperListBox is not null)
                SuperListBox.ItemSetChanged += onSuperListBoxItemSetChanged;
        }

        /// <summary>
        /// True while a refresh is queued but not yet started, so a burst of item set changes
        /// queues just one refresh.
        /// </summary>
        bool isFilterPendingDueToItemSetChange;

        void onSuperListBoxItemSetChanged(Int64 newItemSetId)
        {
            if (!isFilterPendingDueToItemSetChange)
            {
                isFilterPendingDueToItemSetChange = true;
                Dispatcher.InvokeAsync(async () =>
                {
                    // Cleared before the refresh starts, so a change that arrives while the
                    // refresh awaits the provider queues another refresh.
                    isFilterPendingDueToItemSetChange = false;
                    // Passing false means an empty box shows the whole list instead of asking the
                    // provider.
                    try { await refreshFilter(false).ConfigureAwait(false); }
                    catch (Exception) { Debugger.Break(); }
                });
            }
        }

        /// <summary>
        /// As an async void event handler it catches its own exceptions, which would otherwise be
        /// rethrown on the dispatcher.
        /// </summary>
        async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(SearchBox.Text))
                showSearchIcon();
            else
                showCloseIcon();


            // Passing true sends even empty text to the provider.
            try { await refreshFilter(true).ConfigureAwait(false); }
            catch { Debugger.Break(); }
        }


        /// <summary>
        /// When filterOnEmptySearchBox is false and the box is empty, the filter is cleared without
        /// calling the provider.
        /// </summary>
        async ValueTask refreshFilter(Boolean filterOnEmptySearchBox)
        {
            var provider = Provider;
            var listTarget = SuperListBox;

            if (provider is not null && listTarget is not null)
            {
                if (!filterOnEmptySearchBox && string.IsNullOrEmpty(SearchBox.Text))
                {
                    listTarget.FilterOut(Array.Empty<Int32>(), true);
                    HasNoResults = false;
                    NumberOfHiddenItems = 0;
                    return;
                }

                // The result tuple echoes back the search text and item set id it was computed
                // for, so a late result can be checked against the current state.
                var vt = provider.GetFilteredInHandles(SearchBox.Text, listTarget.ItemSetId);
                Int32 numberOfMatchedResults;

                // A result that completed synchronously can't be stale, so it is applied without
                // the check made after the await.
                if (vt.IsCompleted)
                {
                    (var filteredInHandles, numberOfMatchedResults, var handleType, var _, var _) = vt.Result;

                    // Item ids are applied as given; order indices are mapped to ids through the
                    // list, and any other handle type throws.
                    if (handleType == SuperSearchProvidedHandleTypes.ItemIds)
                        listTarget.FilterIn(filteredInHandles, true);
                    else if (handleType == SuperSearchProvidedHandleTypes.OrderIndices)
                        listTarget.FilterIn(filteredInHandles.Select(oi => listTarget.GetIdByOrderIndex(oi)), true);
                    else
                        throw new InvalidEnumArgumentException();
                }
                else
                {
                    (var filteredInHandles, numberOfMatchedResults, var handleType, var searchText, var itemSetId) = await vt;
                    // While awaiting, the user may have typed more or the list may have been given
                    // a new item set, so the outdated result is dropped and the counts are left as
                    // they were.
                    if (searchText != SearchBox.Text || itemSetId != listTarget.ItemSetId)
                        return;

                    if (handleType == SuperSearchProvidedHandleTypes.ItemIds)
                        listTarget.FilterIn(filteredInHandles, true);
                    else if (handleType == SuperSearchProvidedHandleTypes.OrderIndices)
                        listTarget.FilterIn(filteredInHandles.Select(oi => listTarget.GetIdByOrderIndex(oi)), true);
                    else
                        throw new InvalidEnumArgumentException();
                }

                var numberOfFilterOutItems = listTarget.Count;
                HasNoResults = numberOfMatchedResults == 0;
                NumberOfHiddenItems = numberOfFilterOutItems - numberOfMatchedResults;
                return;
            }
        }

        /// <summary>
        /// Clearing the text raises TextChanged, which restores the search icon and refreshes the
        /// filter.
        /// </summary>
        void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
         => SearchBox.Text = "";


        void showSearchIcon()
        {
            SearchIcon.Visibility = Visibility.Visible;
            CloseIcon.Visibility = Visibility.Hidden;
        }

        void showCloseIcon()
        {
            SearchIcon.Visibility = Visibility.Hidden;
            CloseIcon.Visibility = Visibility.Visible;
        }

        void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter clears the search and the key is marked handled so it is not processed any
            // further.
            if (e.Key == Key.Enter)
            {
                SearchBox.Text = "";
                e.Handled = true; // workaround to avoid going to far when key event is bubbling
            }
        }
    }
}

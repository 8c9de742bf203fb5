// Stand-in for DLToolkit's FlowListView (not served here): a ListView that lays FlowItemsSource out
// in rows of FlowColumnCount views, each built from FlowColumnTemplate and bound to its item.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        /// <summary>
        /// Rows are rebuilt only when FlowItemsSource or FlowColumnCount is set. Items added later
        /// to an ObservableCollection that is already set do not appear in this stub. DLToolkit's
        /// FlowListView follows collection-change notifications.
        /// </summary>
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).BuildRows());
        public static readonly BindableProperty FlowColumnCountProperty = BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).BuildRows());
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null);

        public FlowListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                var cell = new ViewCell { View = row };
                cell.BindingContextChanged += (sender, args) =>
                {
                    row.Children.Clear();
                    if (!(cell.BindingContext is IEnumerable items) || FlowColumnTemplate == null)
                        return;
                    foreach (var item in items)
                    {
                        var view = (View)FlowColumnTemplate.CreateContent();
                        view.BindingContext = item;
                        row.Children.Add(view);
                    }
                };
                return cell;
            });
        }

        public IEnumerable FlowItemsSource
        {
            get { return (IEnumerable)GetValue(FlowItemsSourceProperty); }
            set { SetValue(FlowItemsSourceProperty, value); }
        }

        public int FlowColumnCount
        {
            get { return (int)GetValue(FlowColumnCountProperty); }
            set { SetValue(FlowColumnCountProperty, value); }
        }

        public DataTemplate FlowColumnTemplate
        {
            get { return (DataTemplate)GetValue(FlowColumnTemplateProperty); }
            set { SetValue(FlowColumnTemplateProperty, value); }
        }

        void BuildRows()
        {
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var columns = System.Math.Max(1, FlowColumnCount);
            var rows = new List<List<object>>();
            for (var i = 0; i < items.Count; i += columns)
                rows.Add(items.Skip(i).Take(columns).ToList());
            ItemsSource = rows;
        }
    }
}

// Stand-in for the Plugin.InputKit package (Xamarin.Forms.InputKit, not served here):
// SelectionView, a grid of one option view per ItemsSource item (ColumnNumber per row), as
// FrequentlyPurchasedPage and CategorySelectionView use it. Clicking an option selects it and sets
// SelectedItem; RadioButton / Button keep one option selected, MultipleButton toggles each one.
using System;
using System.Collections;
using System.Collections.Specialized;
using Plugin.InputKit.Shared.Abstraction;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    /// <summary>
    /// Only three of InputKit's selection types are here; the package also has check box kinds such
    /// as CheckBox and SingleCheckBox, which this stub lacks.
    /// </summary>
    public enum SelectionType
    {
        Button,
        RadioButton,
        MultipleButton
    }

    public class SelectionView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(SelectionView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).OnItemsSourceChanged((IList)oldValue, (IList)newValue));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectionView), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).ShowSelectedItem());

        public static readonly BindableProperty SelectionTypeProperty =
            BindableProperty.Create(nameof(SelectionType), typeof(SelectionType), typeof(SelectionView), SelectionType.Button,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).BuildOptions());

        public static readonly BindableProperty ColumnNumberProperty =
            BindableProperty.Create(nameof(ColumnNumber), typeof(int), typeof(SelectionView), 2,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).BuildOptions());

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionView), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).BuildOptions());

        BindingBase itemDisplayBinding;

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// This stub has no SelectedIndex, unlike InputKit, which keeps one beside SelectedItem.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public SelectionType SelectionType
        {
            get => (SelectionType)GetValue(SelectionTypeProperty);
            set => SetValue(SelectionTypeProperty, value);
        }

        public int ColumnNumber
        {
            get => (int)GetValue(ColumnNumberProperty);
            set => SetValue(ColumnNumberProperty, value);
        }

        /// <summary>
        /// The colour of a selected option.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// The text shown for an item, bound against the item; without it the item's ToString().
        /// A plain property, as Picker's, so that XAML hands over the binding itself.
        /// </summary>
        public BindingBase ItemDisplayBinding
        {
            get => itemDisplayBinding;
            set
            {
                itemDisplayBinding = value;
                BuildOptions();
            }
        }

        /// <summary>
        /// The option view for one item.
        /// </summary>
        public virtual ISelection GetInstance(object obj)
        {
            // Every selection type gets a SelectableButton in this stub, RadioButton included;
            // InputKit builds a radio button or check box view for those types instead.
            return new SelectableButton(obj, Color) { CanChangeSelectedState = SelectionType == SelectionType.MultipleButton };
        }

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= OnItemsChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += OnItemsChanged;
            }
            BuildOptions();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildOptions();
        }

        void BuildOptions()
        {
            foreach (var child in Children)
            {
                if (child is ISelection old)
                {
                    old.Clicked -= OnOptionClicked;
                }
            }
            Children.Clear();
            ColumnDefinitions.Clear();
            var columns = Math.Max(1, ColumnNumber);
            for (int i = 0; i < columns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            if (ItemsSource == null)
            {
                return;
            }
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                var item = ItemsSource[i];
                var option = GetInstance(item);
                if (!(option is View view))
                {
                    continue;
                }
                if (view is Button button && ItemDisplayBinding is Binding binding)
                {
                    view.BindingContext = item;
                    button.SetBinding(Button.TextProperty, new Binding(binding.Path, BindingMode.OneWay, binding.Converter, binding.ConverterParameter, binding.StringFormat));
                }
                option.Clicked += OnOptionClicked;
                Children.Add(view, i % columns, i / columns);
            }
            ShowSelectedItem();
        }

        /// <summary>
        /// Runs after the option's own Clicked handler has switched its IsSelected.
        /// </summary>
        void OnOptionClicked(object sender, EventArgs e)
        {
            var option = (ISelection)sender;
            // With MultipleButton this stub keeps only the last option clicked on in SelectedItem,
            // and deselecting that option clears it; InputKit also tracks every selected option in
            // SelectedItems, which this stub does not have.
            if (option.IsSelected)
            {
                SelectedItem = option.Value;
            }
            else if (Equals(SelectedItem, option.Value))
            {
                SelectedItem = null;
            }
        }

        void ShowSelectedItem()
        {
            if (SelectionType == SelectionType.MultipleButton)
            {
                return;
            }
            foreach (var child in Children)
            {
                if (child is ISelection option)
                {
                    option.IsSelected = SelectedItem != null && Equals(option.Value, SelectedItem);
                }
            }
        }

        /// <summary>
        /// An option shown as a button, in selectionColor while selected. A click selects it; on a
        /// selected one it deselects it only when CanChangeSelectedState.
        /// </summary>
        public class SelectableButton : Button, ISelection
        {
            readonly Color selectionColor;
            bool isSelected;

            public SelectableButton(object value, Color selectionColor)
            {
                Value = value;
                this.selectionColor = selectionColor;
                Text = value?.ToString();
                Clicked += (sender, e) =>
                {
                    if (!IsSelected)
                    {
                        IsSelected = true;
                    }
                    else if (CanChangeSelectedState)
                    {
                        IsSelected = false;
                    }
                };
            }

            public bool CanChangeSelectedState { get; set; }

            public object Value { get; set; }

            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    isSelected = value;
                    BackgroundColor = value ? selectionColor : Color.Default;
                    OnPropertyChanged();
                }
            }
        }
    }
}

// Stand-in for the Xamarin.CommunityToolkit package (not served here): NumericValidationBehavior
// as the app's XAML sets it on an Entry. IsValid says whether the entry's text is a number within
// MinimumValue..MaximumValue, checked again on each change of the text.
using System.Globalization;
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class NumericValidationBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericValidationBehavior), double.NegativeInfinity,
                propertyChanged: (bindable, oldValue, newValue) => ((NumericValidationBehavior)bindable).Validate());

        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity,
                propertyChanged: (bindable, oldValue, newValue) => ((NumericValidationBehavior)bindable).Validate());

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(NumericValidationBehavior), true, BindingMode.OneWayToSource);

        InputView view;

        public double MinimumValue
        {
            get => (double)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public double MaximumValue
        {
            get => (double)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            view.PropertyChanged += OnViewPropertyChanged;
            Validate();
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.PropertyChanged -= OnViewPropertyChanged;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == InputView.TextProperty.PropertyName)
            {
                Validate();
            }
        }

        /// <summary>
        /// Only parsing and the range are checked here, at once on each text change; the toolkit's
        /// NumericValidationBehavior also has decimal-place limits and, through its base class,
        /// valid and invalid styles, none of which this stub has.
        /// </summary>
        void Validate()
        {
            if (view == null)
            {
                return;
            }
            IsValid = double.TryParse(view.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var number)
                && number >= MinimumValue
                && number <= MaximumValue;
        }
    }
}

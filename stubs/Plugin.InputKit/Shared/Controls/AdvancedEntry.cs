// Stand-in for the Plugin.InputKit package (Xamarin.Forms.InputKit, not served here):
// AdvancedEntry, an Entry with the properties the app's XAML sets. Completed (Enter) runs
// CompletedCommand with CommandParameter.
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    /// <summary>
    /// Derives straight from Entry here, without validation; InputKit's AdvancedEntry is a layout
    /// around an inner Entry that validates its text.
    /// </summary>
    public class AdvancedEntry : Entry
    {
        /// <summary>
        /// BorderColor and CornerRadius are only stored in this stub and change nothing drawn;
        /// InputKit draws them as the entry's frame.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(AdvancedEntry), Color.Default);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(AdvancedEntry), 0d);

        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(AdvancedEntry), 14d,
                propertyChanged: (bindable, oldValue, newValue) => ((AdvancedEntry)bindable).FontSize = (double)newValue);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(AdvancedEntry), default(Thickness));

        public static readonly BindableProperty CompletedCommandProperty =
            BindableProperty.Create(nameof(CompletedCommand), typeof(ICommand), typeof(AdvancedEntry), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(AdvancedEntry), null);

        public AdvancedEntry()
        {
            Completed += (sender, e) =>
            {
                var command = CompletedCommand;
                if (command != null && command.CanExecute(CommandParameter))
                {
                    command.Execute(CommandParameter);
                }
            };
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The size of the text; it sets the Entry's FontSize.
        /// </summary>
        public double TextFontSize
        {
            get => (double)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public ICommand CompletedCommand
        {
            get => (ICommand)GetValue(CompletedCommandProperty);
            set => SetValue(CompletedCommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}

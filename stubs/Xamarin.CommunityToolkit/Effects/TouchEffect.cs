// Stand-in for the Xamarin.CommunityToolkit package (not served here): the TouchEffect attached
// properties the app's XAML sets. A console host has no touch screen: it reads these to run
// Command (a tap) or LongPressCommand (a long press) with their parameters while IsAvailable.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Setting these properties here only stores the values and attaches nothing; in the toolkit,
    /// setting them on an element adds the touch effect, which then runs the commands on touches.
    /// </summary>
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty IsAvailableProperty =
            BindableProperty.CreateAttached("IsAvailable", typeof(bool), typeof(TouchEffect), true);

        /// <summary>
        /// Stored only: nothing here makes the element's children input transparent, as the toolkit
        /// does while this is true.
        /// </summary>
        public static readonly BindableProperty ShouldMakeChildrenInputTransparentProperty =
            BindableProperty.CreateAttached("ShouldMakeChildrenInputTransparent", typeof(bool), typeof(TouchEffect), true);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);

        public static bool GetIsAvailable(BindableObject bindable) => (bool)bindable.GetValue(IsAvailableProperty);

        public static void SetIsAvailable(BindableObject bindable, bool value) => bindable.SetValue(IsAvailableProperty, value);

        public static bool GetShouldMakeChildrenInputTransparent(BindableObject bindable) => (bool)bindable.GetValue(ShouldMakeChildrenInputTransparentProperty);

        public static void SetShouldMakeChildrenInputTransparent(BindableObject bindable, bool value) => bindable.SetValue(ShouldMakeChildrenInputTransparentProperty, value);
    }
}

// Stand-in for the Plugin.InputKit package (Xamarin.Forms.InputKit, not served here): one option
// view of a SelectionView. The view raises Clicked when the user picks it.
using System;

namespace Plugin.InputKit.Shared.Abstraction
{
    public interface ISelection
    {
        bool IsSelected { get; set; }

        object Value { get; set; }

        event EventHandler Clicked;
    }
}

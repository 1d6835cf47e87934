/*
 * Replaces radio-button items with SelectableButton instances built from the item and the view's
 * Color, and leaves other selection types to the base view.
 */
using Plugin.InputKit.Shared.Abstraction;
using Plugin.InputKit.Shared.Controls;
using Xamarin.Forms;

namespace Brarinex.App
{
    public class CategorySelectionView : SelectionView
    {

        public override ISelection GetInstance(object obj)
        {
            if (SelectionType == SelectionType.RadioButton)
            {
                return new SelectableButton(obj, Color) { CanChangeSelectedState = true };
            }
            // Any selection type other than RadioButton gets the base SelectionView's own item.
            return base.GetInstance(obj);
        }
    }
}

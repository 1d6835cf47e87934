/*
 * Slides the attached view horizontally in an endless loop while IsPopupVisible is true, and stops
 * the loop when it turns false or the behavior is detached. The behavior copies the view's binding
 * context into its own, so IsPopupVisible can be bound against the same view model as the view.
 * Setting the property to true makes the view visible and commits the animation. Setting it to
 * false only aborts the animation by name, so the view stays visible.
 */
using System;
using Xamarin.Forms;

namespace Brarinex.App.Behavior
{
    public class MarqueeAnimBehavior : Behavior<View>
    {
        private View targetView;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // The view is kept in a field because the property-changed callback only receives the
            // behavior and must reach the view through it.
            targetView = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // A behavior does not inherit the view's binding context by itself, so bindings set on
            // the behavior resolve only after this copy.
            BindingContext = targetView.BindingContext;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            // The animation is aborted before targetView is cleared, because StopMarqueeAnim reads
            // targetView to find it.
            StopMarqueeAnim();
            targetView = null;
            base.OnDetachingFrom(bindable);
        }

        void StartMarqueeAnim()
        {
            // TranslationX runs from +Width to -Width, so the view enters from its right and
            // leaves past its left; for a width of 300, the value goes from 300 down to -300.
            var animation = new Animation(v => targetView.TranslationX = v, targetView.Width, -1 * targetView.Width);

            // One linear pass takes 8000 ms with an 8 ms tick, and because repeat always returns
            // true it restarts until aborted under the same name.
            animation.Commit(targetView, "MarqueeAnimation", rate: 8, length: 8000, easing: Easing.Linear, repeat: () => true);
        }
        void StopMarqueeAnim()
        {
            // Without an attached view there is nothing to abort, so the call does nothing.
            if (targetView != null)
            {
                targetView.AbortAnimation("MarqueeAnimation");
            }
        }

        #region Behavior Attribute

        /// <summary>
        /// The value defaults to false and binds two-way by default, and every change goes through
        /// OnIsPopupVisibleChanged.
        /// </summary>
        public static readonly BindableProperty IsPopupVisibleProperty = BindableProperty.Create(
            propertyName: "IsPopupVisible",
            returnType: typeof(bool),
            declaringType: typeof(MarqueeAnimBehavior),
            defaultValue: false,
            propertyChanged: OnIsPopupVisibleChanged,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsPopupVisible
        {
            get => (bool)GetValue(IsPopupVisibleProperty);
            set => SetValue(IsPopupVisibleProperty, value);
        }

        static void OnIsPopupVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as MarqueeAnimBehavior)?.AnimatePopup((bool)newValue);
        }

        void AnimatePopup(bool show)
        {
            // Only the true branch touches visibility; turning the flag off stops motion and
            // leaves the view where the animation left it.
            if (show)
            {
                //設定為顯示
                targetView.IsVisible = true;

                //開始動畫
                StartMarqueeAnim();
            }
            else
            {
                //停止動畫
                StopMarqueeAnim();
            }
        }

        #endregion
    }
}

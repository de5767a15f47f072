/*
 * Provides an attached boolean property that gives keyboard focus to a Button when the property
 * becomes true. The change callback ignores targets that are not Buttons and changes to false, so
 * clearing the flag leaves focus where it is. WPF calls the callback only on an actual change, so
 * setting true on an element that is already true does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  internal static class FocusAttachedBehavior
  {
    /// <summary>
    /// The default of false means the first set to true on an element raises the callback.
    /// </summary>
    public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(Boolean), typeof(FocusAttachedBehavior), new PropertyMetadata(false, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
                                                                                                                                                                                               {
                                                                                                                                                                                                 var button = o as Button;
                                                                                                                                                                                                 if (button == null) return;


                                                                                                                                                                                                 // NewValue is a boxed bool; the as-cast gives null
                                                                                                                                                                                                 // only for a non-bool value.
                                                                                                                                                                                                 var isFocused = args.NewValue as Boolean?;
                                                                                                                                                                                                 if (isFocused == null) return;

                                                                                                                                                                                                 if (isFocused.Value)
                                                                                                                                                                                                 {
                                                                                                                                                                                                   button.Focus();
                                                                                                                                                                                                   return;
                                                                                                                                                                                                 }
                                                                                                                                                                                               }));

    /// <summary>
    /// XAML locates the attached property through this static Set/Get pair, found by name.
    /// </summary>
    public static void SetIsFocused(DependencyObject element, bool value)
    {
      element.SetValue(IsFocusedProperty, value);
    }

    public static bool GetIsFocused(DependencyObject element)
    {
      // The unboxing cast relies on the registered type Boolean and its default of false, so
      // GetValue always returns a bool.
      return (bool)element.GetValue(IsFocusedProperty);
    }
  }
}

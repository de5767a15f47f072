/*
 * Supplies the text, icon, buttons and result that a message box view binds to. The constructor
 * picks a localized resource set by culture name, maps the WPF image kind to a system icon, and
 * builds one button per choice in the requested set. Every button shares one command that writes
 * its result into Result. Result starts at the caller's default, so closing without a button keeps
 * the default, and the button matching it is marked for focus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fdi.Ui.Common;
using ICommand = System.Windows.Input.ICommand;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  internal class MessageBoxViewModel
  {
    private readonly ResourceManager _resourceManager;
    private ImageSource _icon;
    private List<MessageBoxButton> _buttons;
    private MessageBoxResult _result;

    public MessageBoxViewModel(string title, string message, MessageBoxImage icon, System.Windows.MessageBoxButton button, MessageBoxResult defaultResult, CultureInfo currentCulture)
    {
      _resourceManager = GetResourceManger(currentCulture);
      Title = title;
      Message = message;

      // Must be set before InitializeButtons, which compares each button's result with it to
      // choose the focused one.
      _result = defaultResult;

      InitializeIcon(icon);
      // The shared command casts its parameter to MessageBoxResult; the view passes each button's
      // AssociatedResult as that parameter.
      InitializeButtons(button, currentCulture, new DelegateCommand(param => _result = (MessageBoxResult)param));
    }
    
    public string Title { get; private set; }
    public string Message { get; private set; }

    public ImageSource Icon { get { return _icon; } }
    public Visibility IconVisibility { get { return Icon == null ? Visibility.Collapsed : Visibility.Visible; } }
    public IEnumerable<MessageBoxButton> Buttons { get { return _buttons; } }

    public MessageBoxResult Result { get { return _result; } }

    /// <summary>
    /// Kinds that are not listed, such as None, leave the icon null, and IconVisibility then
    /// collapses it. Error and Stop share Hand's value, Warning shares Exclamation's, and
    /// Information shares Asterisk's, so they reach these same cases.
    /// </summary>
    private void InitializeIcon(MessageBoxImage messageBoxImage)
    {
      switch (messageBoxImage)
      {
        case MessageBoxImage.Hand:
          _icon = ToBitmapImageSource(System.Drawing.SystemIcons.Error);
          break;
        case MessageBoxImage.Question:
          _icon = ToBitmapImageSource(System.Drawing.SystemIcons.Question);
          break;
        case MessageBoxImage.Exclamation:
          _icon = ToBitmapImageSource(System.Drawing.SystemIcons.Warning);
          break;
        case MessageBoxImage.Asterisk:
          _icon = ToBitmapImageSource(System.Drawing.SystemIcons.Information);
          break;
      }
    }

    /// <summary>
    /// A button set that is not listed leaves the list empty. With OK alone the button is always
    /// focused. For the other sets only the button matching the default is, so YesNo with default
    /// No focuses No, and a default matching no button focuses none.
    /// </summary>
    private void InitializeButtons(System.Windows.MessageBoxButton buttons, CultureInfo cultureInfo, ICommand buttonCommand)
    {
      _buttons = new List<MessageBoxButton>();
      switch (buttons)
      {
        case System.Windows.MessageBoxButton.OK:
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_OK", cultureInfo), buttonCommand, MessageBoxResult.OK, true));
          break;
        case System.Windows.MessageBoxButton.OKCancel:
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_OK", cultureInfo), buttonCommand, MessageBoxResult.OK, _result == MessageBoxResult.OK));
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_CANCEL", cultureInfo), buttonCommand, MessageBoxResult.Cancel, _result == MessageBoxResult.Cancel));
          break;
        case System.Windows.MessageBoxButton.YesNo:
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_YES", cultureInfo), buttonCommand, MessageBoxResult.Yes, _result == MessageBoxResult.Yes));
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_NO", cultureInfo), buttonCommand, MessageBoxResult.No, _result == MessageBoxResult.No));
          break;
        case System.Windows.MessageBoxButton.YesNoCancel:
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_YES", cultureInfo), buttonCommand, MessageBoxResult.Yes, _result == MessageBoxResult.Yes));
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_NO", cultureInfo), buttonCommand, MessageBoxResult.No, _result == MessageBoxResult.No));
          _buttons.Add(new MessageBoxButton(_resourceManager.GetString("RES_CANCEL", cultureInfo), buttonCommand, MessageBoxResult.Cancel, _result == MessageBoxResult.Cancel));
          break;
      }
    }

    /// <summary>
    /// Converts a GDI icon to a WPF image through a GDI bitmap handle; any exception yields null,
    /// which hides the icon. GetHbitmap allocates an unmanaged handle, so finally releases it with
    /// DeleteObject.
    /// </summary>
    private ImageSource ToBitmapImageSource(System.Drawing.Icon icon)
    {
      var hBitmap = IntPtr.Zero;
      try
      {
        hBitmap = icon.ToBitmap().GetHbitmap();
        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
      catch (Exception)
      {
        return null;
      }
      finally
      {
        if (hBitmap != IntPtr.Zero) DeleteObject(hBitmap);
      }
    }
    
    [DllImport("gdi32")]
    private static extern int DeleteObject(IntPtr handle);
    
    /// <summary>
    /// Maps eight exact culture names to resource sets. Any other culture, including region
    /// variants such as en-GB and neutral cultures, falls back to English, as does null. The set is
    /// loaded from the assembly that defines DeviceWindowFactory.
    /// </summary>
    private ResourceManager GetResourceManger(CultureInfo culture)
    {
      string resourceName;
      if (culture != null)
      {
        if (culture.Name == "en-US")
        {
          resourceName = "Fdi.Ui.Resources.Resources-EN";
        }
        else if (culture.Name == "ru-RU")
        {
          resourceName = "Fdi.Ui.Resources.Resources-RU";
        }
        else if (culture.Name == "zh-CN")
        {
          resourceName = "Fdi.Ui.Resources.Resources-ZH";
        }
        else if (culture.Name == "fr-FR")
        {
          resourceName = "Fdi.Ui.Resources.Resources-FR";
        }
        else if (culture.Name == "de-DE")
        {
          resourceName = "Fdi.Ui.Resources.Resources-DE";
        }
        else if (culture.Name == "ja-JP")
        {
          resourceName = "Fdi.Ui.Resources.Resources-JA";
        }
        else if (culture.Name == "es-ES")
        {
          resourceName = "Fdi.Ui.Resources.Resources-ES";
        }
        else if (culture.Name == "it-IT")
        {
          resourceName = "Fdi.Ui.Resources.Resources-IT";
        }
        else
        {
          resourceName = "Fdi.Ui.Resources.Resources-EN";
        }
      }
      else
      {
        resourceName = "Fdi.Ui.Resources.Resources-EN";
      }

      var assembly = typeof(DeviceWindowFactory).Assembly;
      return new ResourceManager(resourceName, assembly);
    }
    /// <summary>
    /// Holds the label, the shared command, the result the button sends, and whether the button
    /// should take initial focus.
    /// </summary>
    public class MessageBoxButton
    {
      public MessageBoxButton(string label, ICommand command, MessageBoxResult associtatedResult, bool isFocused)
      {
        Label = label;
        Command = command;
        AssociatedResult = associtatedResult;
        IsFocused = isFocused;
      }

      public string Label { get; private set; }
      public ICommand Command { get; private set; }
      public MessageBoxResult AssociatedResult { get; private set; }
      public bool IsFocused { get; private set; }
    }
  }
}

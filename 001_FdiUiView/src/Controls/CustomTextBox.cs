/*
 * Text box for editing the parameter value bound as its DataContext. Without keyboard focus, and
 * when the parameter has no set nonzero height, it swaps its scrolling content host for a trimmed
 * TextBlock. Typing updates the view model's change state and starts a modification from Idle or
 * an errored state. Losing focus parses Text by view model kind, either completes or fails that
 * modification, then calls ControlModify. The view model's LayoutUpdated event and the
 * keyboard-focus overrides both choose the content host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Controls
{
    class CustomTextBox : TextBox
    {
        public CustomTextBox()
        {
            // Applies the style keyed by TextBox, since implicit styles are looked up by the
            // control's own derived type.
            this.SetResourceReference(StyleProperty, typeof(TextBox));
            //Focusable更改后不能获取焦点
            IsEnabledChanged += CustomTextBox_IsEnabledChanged;
        }
        #region 事件处理
        /// <summary>
        /// When the enabled state flips while the view model still marks this parameter focused,
        /// focus is restored both logically and for the keyboard. Focused is also set so a two-way
        /// binding sees it.
        /// </summary>
        private void CustomTextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TextBox).DataContext is IParameterViewModelBase model)
            {
                if (model.IsFocused)
                {
                    this.Focus();
                    Focused = true;
                    Keyboard.Focus(this);
                }
            };
        }

        #endregion
        /// <summary>
        /// Set once in OnInitialized; the helper properties below read it, so they must not run
        /// before that.
        /// </summary>
        private IParameterViewModelBase _viewModel;
        /// <summary>
        /// The template's original content-host content, saved the first time the TextBlock display
        /// replaces it. It is null until then, which SetDefaultContentHost treats as nothing to
        /// restore.
        /// </summary>
        private object _defaultPartContent;
        private TextBlock _partContentForKeyboardLostFocusedDisplay;
        /// <summary>
        /// Cleared only around the programmatic refocus in OnTextChanged, so focus gained there
        /// keeps the caret instead of selecting all the text.
        /// </summary>
        private bool _selectAllText = true;
        /// <summary>
        /// True only when the parameter's height is specified and nonzero; in that case the
        /// scrolling host stays in place even without focus.
        /// </summary>
        private bool CanShowHorizontalScrollbar
        {
            get { return (_viewModel.UidParameter != null && _viewModel.UidParameter.HeightSpecified && _viewModel.UidParameter.Height != 0); }
        }
        /// <summary>
        /// Octet values always allow line breaks. String values allow them only for the Ascii,
        /// Base64Binary or Hex types with a non-null UidParameter, and every other kind does not.
        /// </summary>
        private bool CanAcceptReturns
        {
            get
            {
                if (_viewModel is IOctetParameterViewModel)
                    return true;
                if (_viewModel is IStringParameterViewModel stringParameterViewModel)
                    return (stringParameterViewModel.UidParameter != null) && (stringParameterViewModel.StringTypeInfo == StringDataT.Ascii || stringParameterViewModel.StringTypeInfo == StringDataT.Base64Binary || stringParameterViewModel.StringTypeInfo == StringDataT.Hex);
                return false;
            }
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // DataContext must already be a parameter view model here, since the next line
            // subscribes to it without a null check.
            _viewModel = DataContext as IParameterViewModelBase;
            _viewModel.LayoutUpdated += ParameterViewModelOnLayoutUpdated;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            AcceptsReturn = CanAcceptReturns;
            if (_viewModel is IStringParameterViewModel stringParameterViewModel && stringParameterViewModel.StringTypeInfo == StringDataT.UtcTime)
                CharacterCasing = CharacterCasing.Upper;
            // String and octet values align left; every other kind, such as numeric or date/time,
            // aligns right.
            TextAlignment = _viewModel is IStringParameterViewModel || _viewModel is IOctetParameterViewModel ? TextAlignment.Left : TextAlignment.Right;
            if (CanShowHorizontalScrollbar)
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Deferred through the dispatcher so the swap runs after template application has
            // finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsKeyboardFocused && !CanShowHorizontalScrollbar)
                    SetCustomContentHost();
            }));
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!CanShowHorizontalScrollbar)
                SetCustomContentHost();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Restores the editable scrolling host so the user edits the real text presenter, not
            // the read-only TextBlock.
            SetDefaultContentHost();
            // Select-all is skipped for date/time parameters and for the refocus triggered from
            // OnTextChanged.
            if (e.OriginalSource is TextBox textBox && !(DataContext is IDateTimeOrTimestampParameterViewModelBase) && _selectAllText)
                textBox.SelectAll();
            base.OnGotKeyboardFocus(e);
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            Focused = true;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (DataContext is IParameterViewModelBase parameterViewModel)
            {
                switch (parameterViewModel.ModificationState)
                {
                // Only an edit already prepared by OnTextChanged is committed; in other states the
                // text is not parsed, but ControlModify below still runs.
                case ModificationState.WaitingForServerResponse:
                        object newValue;
                        bool exceptionDetected;
                        // Each kind parses Text itself and reports a parse error through
                        // exceptionDetected; the extra out values are discarded. For example, a
                        // numeric ParseValue that reports an error makes the edit fail instead of
                        // completing with a value.
                        if (parameterViewModel is INumericParameterViewModel numericParameterViewModel)
                            newValue = numericParameterViewModel.ParseValue(Text, out exceptionDetected, out bool allowHexToDisplay);
                        else if (parameterViewModel is IStringParameterViewModel stringParameterViewModel)
                            newValue = stringParameterViewModel.ParseValue(Text, out exceptionDetected);
                        else if (parameterViewModel is IOctetParameterViewModel octetParameterViewModel)
                            newValue = octetParameterViewModel.ParseValue(Text, out exceptionDetected);
                        else if (parameterViewModel is IDateTimeOrTimestampParameterViewModelBase dateTimeParameterViewModelBase)
                            newValue = dateTimeParameterViewModelBase.ParseValue(Text, out exceptionDetected, out bool dateTimeIsLocalTime);
                        else { parameterViewModel.FailModification(); break; }

                        if (exceptionDetected)
                            parameterViewModel.FailModification();
                        else
                        {
                            parameterViewModel.CompleteModification(newValue);
                        }

                        break;
                }
                parameterViewModel.ControlModify();
            }
            Focused = false;
            base.OnLostFocus(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Changes made before initialization, or while the view model writes a server value,
            // are not treated as user edits.
            if (IsInitialized && DataContext is IParameterViewModelBase parameterViewModel && !parameterViewModel.IsUpdatingServerValue)
            {
                if (parameterViewModel is INumericParameterViewModel numericParameterViewModel)
                    numericParameterViewModel.UpdateChangeStateAndStatusInfoAfterModification(Text);
                else if (parameterViewModel is IStringParameterViewModel stringParameterViewModel)
                    stringParameterViewModel.UpdateChangeStateAndStatusInfoAfterModification(Text);
                else if (parameterViewModel is IOctetParameterViewModel octetParameterViewModel)
                    octetParameterViewModel.UpdateChangeStateAndStatusInfoAfterModification(Text);
                else if (parameterViewModel is IDateTimeOrTimestampParameterViewModelBase dateTimeParameterViewModelBase)
                    dateTimeParameterViewModelBase.UpdateChangeStateAndStatusInfoAfterModification(Text);
                // Status info is updated first. A modification is then prepared only from Idle or
                // after an errored acknowledgment; in other states, such as an edit already
                // waiting, typing just updates status.
                switch (parameterViewModel.ModificationState)
                {
                case ModificationState.Idle:
                case ModificationState.WaitingForServerAcknowledgmentAndErrored:
                        // If focus has moved away, the callback refocuses the box and clears
                        // _selectAllText around the call, so OnGotKeyboardFocus does not select
                        // the text being typed.
                        parameterViewModel.PrepareModification((ex) =>
                        {
                            if (!IsKeyboardFocused)
                            {
                                _selectAllText = false;
                                Keyboard.Focus(this);
                                _selectAllText = true;
                            }
                        });
                        break;
                }
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// When unfocused without a set height, shows the TextBlock display with horizontal
        /// scrolling disabled. Otherwise it shows the editable host with horizontal scrolling and
        /// forces an immediate layout pass.
        /// </summary>
        private void ParameterViewModelOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            AcceptsReturn = CanAcceptReturns;
            if (!IsKeyboardFocused && !CanShowHorizontalScrollbar)
            {
                SetCustomContentHost();
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                SetDefaultContentHost();
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                UpdateLayout();
            }
        }

        /// <summary>
        /// Does nothing unless PART_ContentHost is a ScrollViewer. The first call stores the host's
        /// original content before building the TextBlock, whose margin and padding bindings read
        /// that stored content, so the order matters.
        /// </summary>
        private void SetCustomContentHost()
        {
            if (GetTemplateChild("PART_ContentHost") is ScrollViewer partContentHost)
            {
                //PART_ContentHost可能超出了指定的行数宽度，可能出现绘制区域超出指定范围。或者参数值存在单引号等会被WPF处理为换行属性的内容进行存储。现在在编辑框失去焦点时换成TextBlock显示。
                if (_partContentForKeyboardLostFocusedDisplay == null)
                {
                    _defaultPartContent = partContentHost.Content;
                    _partContentForKeyboardLostFocusedDisplay = CreatePartContentForKeyboardLostFocusedDisplay(partContentHost);
                }
                partContentHost.Content = _partContentForKeyboardLostFocusedDisplay;
                PartContentOnKeyboardLostFocus = _partContentForKeyboardLostFocusedDisplay;
            }
        }
        /// <summary>
        /// Has no effect until SetCustomContentHost has run once, since no content is saved before
        /// then.
        /// </summary>
        private void SetDefaultContentHost()
        {
            if (GetTemplateChild("PART_ContentHost") is ContentControl partContentHost && _defaultPartContent != null)
            {
                partContentHost.Content = _defaultPartContent;
                PartContentOnKeyboardLostFocus = null;
            }
        }
        /// <summary>
        /// The TextBlock mirrors the box's Text, colors and alignments and takes margin and padding
        /// from the original content, so it lines up with the editor. MaxWidth follows the viewport
        /// width, so CharacterEllipsis trims long values at the visible edge.
        /// </summary>
        private TextBlock CreatePartContentForKeyboardLostFocusedDisplay(ScrollViewer partContentHost)
        {
            Binding bindingText = new Binding("Text"){Source = this};
            Binding bindingMaxWidth = new Binding("ViewportWidth"){Source = partContentHost};
            Binding bindingMargin = new Binding("Margin"){Source = _defaultPartContent};
            Binding bindingPadding = new Binding("Padding"){Source = _defaultPartContent};
            Binding bindingForeground = new Binding("Foreground"){Source = this};
            Binding bindingBackground = new Binding("Background"){Source = this};
            Binding bindingVerticalContentAlignment = new Binding("VerticalContentAlignment"){Source = this};
            Binding bindingHorizontalAlignment = new Binding("HorizontalAlignment"){Source = this};

            TextBlock result = new TextBlock{TextTrimming = TextTrimming.CharacterEllipsis};
            
            BindingOperations.SetBinding(result, TextBlock.TextProperty, bindingText);
            BindingOperations.SetBinding(result, MaxWidthProperty, bindingMaxWidth);
            BindingOperations.SetBinding(result, MarginProperty, bindingMargin);
            BindingOperations.SetBinding(result, PaddingProperty, bindingPadding);
            BindingOperations.SetBinding(result, ForegroundProperty, bindingForeground);
            BindingOperations.SetBinding(result, BackgroundProperty, bindingBackground);
            BindingOperations.SetBinding(result, VerticalAlignmentProperty, bindingVerticalContentAlignment);
            BindingOperations.SetBinding(result, VerticalContentAlignmentProperty, bindingVerticalContentAlignment);
            BindingOperations.SetBinding(result, HorizontalAlignmentProperty, bindingHorizontalAlignment);

            return result;
        }

        /// <summary>
        /// Holds the TextBlock while the unfocused display is shown and null while the editable
        /// host is shown.
        /// </summary>
        public object PartContentOnKeyboardLostFocus
        {
            get { return GetValue(PartContentOnKeyboardLostFocusProperty); }
            set { SetValue(PartContentOnKeyboardLostFocusProperty, value); }
        }
        public static readonly DependencyProperty PartContentOnKeyboardLostFocusProperty = DependencyProperty.Register("PartContentOnKeyboardLostFocus", typeof(object), typeof(CustomTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Two-way by default, so a binding both receives the focus state set by the focus handlers
        /// and can push true to move focus here.
        /// </summary>
        public bool Focused
        {
            get { return (bool)GetValue(FocusedProperty); }
            set {  SetValue(FocusedProperty, value); }
        }
        public static readonly DependencyProperty FocusedProperty = DependencyProperty.Register("Focused", typeof(bool), typeof(CustomTextBox),
    new FrameworkPropertyMetadata(OnFocusChanged) { BindsTwoWayByDefault = true });

        private static void OnFocusChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // source is the DependencyObject (e.g. your UIElement), on which this PropertyChangedCallback got attached
            // e.NewValue contains the new value which was passed to the property
            if ((bool)e.NewValue && source is CustomTextBox editor)
            {
                // Only true moves focus; setting false leaves focus where it is.
                editor.Focus();
            }
        }
    }
}

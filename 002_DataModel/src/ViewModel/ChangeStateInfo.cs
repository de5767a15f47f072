/*
 * Holds the change state of one item, always treated as read-write (HandlingT.rw), as a bindable
 * WPF object. Setting StatusCode derives ChangeState and a localized StatusInfo through
 * ParameterViewModelBase. It then raises notifications for the status, tooltip and colour
 * properties and refreshes the image. The tooltip text and brushes are not stored: every read
 * recomputes them from the current change state, status code and display options, so the
 * notifications are what make bound views read them again. The status getters and the image and
 * display-options setters check that the caller is on the renderer's dispatcher thread.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

using System.Windows.Threading;

namespace Fdi.Ui.ViewModel
{
	using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
	/// <summary>
	/// StatusCode can only be changed by code in this assembly because its setter is internal.
	/// </summary>
	internal class ChangeStateInfo : INotifyPropertyChanged, IChangeStateInfo
	{
		private readonly LocalizedResources _localizedResources;
		private readonly IUidRendererState _rendererState;
		/// <summary>
		/// Captured once from the renderer state. VerifyAccess against it throws
		/// InvalidOperationException when a member is used from another thread.
		/// </summary>
		private readonly Dispatcher _dispatcher;

		private string _statusInfo;
		private StatusCode _statusCode;
		private ChangeState _changeState;
		private object _changeStateImage;
		private DisplayOptions _displayOptions;

        public ChangeStateInfo(IUidRendererState rendererState)
		{
			_rendererState = rendererState;
			_dispatcher = _rendererState.Dispatcher;
			_localizedResources = _rendererState.LocalizedResources;

			// Assigning through the property rather than the field derives ChangeState, StatusInfo
			// and the image. If Coms equals the field's default value, the setter returns early
			// and those stay unset.
			StatusCode = StatusCode.Coms; // Initial state. So that internal StatusCode property is well behaved.
		}

		#region IChangeStateInfo members
		public StatusCode StatusCode
		{
			get
			{
			    _dispatcher.VerifyAccess();
				return _statusCode;
			}
 			internal set
			{
				// Equal codes return early, so repeated assignments raise no notifications and
				// don't rebuild the image.
				if (_statusCode == value)
					return;

				_statusCode = value;
				// _changeState must be updated before the notifications below, because the tooltip
				// text, colours and image all read it together with _statusCode.
				ChangeState = ParameterViewModelBase.ChangeStateFromStatusCode(_statusCode);
				this.StatusInfo = ParameterViewModelBase.StatusInfoFromStatusCode(_statusCode, _localizedResources, _rendererState);
				this.OnPropertyChanged("StatusCode");
				// These three properties have no setters, so raising their names here is the only
				// signal that their computed values changed.
				this.OnPropertyChanged("ChangeStateToolTipText");
				this.OnPropertyChanged("ChangeStateToolTipTextColor");
				this.OnPropertyChanged("ChangeStateColor");
				UpdateChangeStateImageIfRequired();                
			}
		}

		public string StatusInfo
		{
			get
			{
                _dispatcher.VerifyAccess();
				return _statusInfo;
			}
			private set
			{
				// There is no equality check, so every assignment raises StatusInfo; this happens
				// on each status code change.
				_statusInfo = value;
				this.OnPropertyChanged("StatusInfo");
			}
		}

		public ChangeState ChangeState
		{
			get
			{
                _dispatcher.VerifyAccess();
                return _changeState;
			}
			private set
			{
				if (_changeState == value)
					return;

				_changeState = value;
				this.OnPropertyChanged("ChangeState");
			}            
            
		}

		public string ChangeStateToolTipText
		{
			get 
			{
				return ParameterViewModelBase.GetChangeStateToolTipText(_changeState, _statusCode, HandlingT.rw, _displayOptions, _localizedResources, _rendererState); 
			}
		}
		public Brush ChangeStateToolTipTextColor
		{
			get 
			{
				return ParameterViewModelBase.GetChangeStateToolTipTextColor(_changeState, _statusCode, HandlingT.rw, _displayOptions);
			}
		}
		public Brush ChangeStateColor
		{
			get
			{
				return ParameterViewModelBase.GetChangeStateColor(_changeState, _statusCode, HandlingT.rw, _displayOptions);
			}
		}

		public object ChangeStateImage
		{
			get
			{
				// Unlike the setter, the getter does not verify the calling thread.
				return _changeStateImage;
			}
			set
			{
                _dispatcher.VerifyAccess();
                _changeStateImage = value;
				OnPropertyChanged("ChangeStateImage");
			}
		}
		public DisplayOptions DisplayOptions
		{
			get {
                return _displayOptions; 
            }
			set 
			{
                _dispatcher.VerifyAccess();

                if (_displayOptions == value)
					return;

				_displayOptions = value;
				// The image is refreshed before DisplayOptions is raised, so a handler of that
				// notification already sees the image for the new options.
				UpdateChangeStateImageIfRequired(); 
				OnPropertyChanged("DisplayOptions");
			}
		}

		private void UpdateChangeStateImageIfRequired()
		{
			// With UseCustomChangeStateImage set, the image is left as assigned through the public
			// setter. Otherwise it is replaced by the standard image for the current state and
			// code.
			if (!DisplayOptions.HasFlag(DisplayOptions.UseCustomChangeStateImage))
				ChangeStateImage = ParameterViewModelBase.GetChangeStateImage(_changeState, _statusCode, HandlingT.rw, _localizedResources);
		}

		#endregion

		#region INotifyPropertyChanged members
		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call can't cause a NullReferenceException.
			var temp = this.PropertyChanged;
			if (temp != null)
			{
				PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
				temp(this, e);
			}
		}
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		void VerifyPropertyName(string propertyName)
		{
			// verify that the property name matches a real, public, instance property on this object
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
				Debug.Fail("Invalid propertyName specified in call to OnStatusCodePropertyChanged: " + propertyName);
		}
		#endregion
	}
}

/*
 * Shows one layout image whose pixels come from live device data, and turns the image's link into
 * a window, dialog, action or plugin launch. The constructor calls Update, which hands the image
 * to UpdateImage. On the first call or a node path change, UpdateImage removes the old data item
 * and adds a new one in the device context's data item store. The asynchronous add callback then
 * hooks OnDataUpdated, which decodes each byte value into a GDI+ bitmap held in _bitmap.
 * StartAnimate, StopAnimate and the frame callbacks all work on that shared bitmap, so animation
 * must be stopped before _bitmap is replaced or cleared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    using System.Drawing.Imaging;
    using System.IO;

    using Fdi.Ui.Common;
    using Fdi.Ui.Common.Utilities;
    using Fdi.Ui.DataModel;
    using Fdi.Ui.ViewModel.Layout;
    using Fdi.Ui.View;


    /// <summary>
    /// View model behind an image element. The layout description supplies the node path,
    /// visibility, alignment and link, while the displayed bitmap comes from the device value at
    /// that node path.
    /// </summary>
    internal sealed class ImageViewModel : ViewModelBase, IImageViewModel
    {
        /// <summary>
        /// Renderer state context
        /// </summary>
        private readonly IUidRendererState _rendererState;

        /// <summary>
        /// DeviceContext
        /// </summary>
        private readonly DeviceContext _deviceContext;

        /// <summary>
        /// ParentViewModel
        /// </summary>
        private readonly LayoutViewModelBase _parentLayoutViewModel;

        /// <summary>
        /// LayoutContext
        /// </summary>
        private readonly UidLayoutContext _layoutContext;

        /// <summary>
        /// ExecuteLinkCommand
        /// </summary>
        private readonly ICommand _executeLinkCommand;

        /// <summary>
        /// backing field for UiImage
        /// </summary>
        private ImageT _uidImage;

        #region Backing Fields
        /// <summary>
        /// Backing fields for public properties
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Backing fields for public properties
        /// </summary>
        private ImageSource _imageSource;
        /// <summary>
        /// Backing fields for public properties
        /// </summary>
        private ImageSource _animatedImageSource;
        #endregion

        /// <summary>
        /// Backing fields for private properties
        /// </summary>
        private Bitmap _bitmap;

        /// <summary>
        /// DataItem ClientHandle
        /// </summary>
        private uint? _clientHandle;

        /// <summary>
        /// DataItem
        /// </summary>
        private DataItem _dataItem;

        /// <summary>
        /// DataUpdateHandler registration status
        /// </summary>
        private bool _dataUpdateHandlerRegistered;

        /// <summary>
        /// Dispose pattern
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Display options
        /// </summary>
        private DisplayOptions _displayOptions;

        /// <summary>
        /// Deletes a GDI object.
        /// </summary>
        /// <param name="hObject">
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        #region Constructor/Destructor

        /// <summary>
        /// The parent's PropertyChanged is hooked before the first Update so that Access changes
        /// re-evaluate ImageLinkType. Update(image) then starts the data item subscription, because
        /// _uidImage is still null at that point.
        /// </summary>
        internal ImageViewModel(IUidRendererState rendererState, DeviceContext deviceContext, LayoutViewModelBase parentLayoutViewModel, UidLayoutContext layoutContext, ImageT image)
            : base(rendererState)
        {
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _parentLayoutViewModel = parentLayoutViewModel;
            _layoutContext = layoutContext;
            _parentLayoutViewModel.PropertyChanged += OnParentPropertyChanged;

            // Create commands
            _executeLinkCommand = new DelegateCommand(this.ExecuteLink, this.CanExecuteLink);

            // Initialize all the UID properties
            Update(image);
        }

        /// <summary>
        /// The _disposed flag guards the cleanup. The base Dispose sits in finally, so it runs even
        /// when removing the data item throws or the early return below is taken.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                try
                {
                    if (disposing)
                    {
                        _parentLayoutViewModel.PropertyChanged -= OnParentPropertyChanged;

                        // Cleanup the DataItem for this image, if we added one
                        if (!_clientHandle.HasValue)
                        {
                            // Without a client handle no data item was ever added, so there is
                            // nothing to unhook or remove. The finally block still calls the base
                            // Dispose.
                            return;
                        }

                        // The handler is attached only after the asynchronous add finds the item,
                        // so this flag, not the handle, tells whether there is anything to unhook.
                        if (_dataUpdateHandlerRegistered)
                        {
                            _dataItem.DataUpdated -= OnDataUpdated;
                            _dataUpdateHandlerRegistered = false;
                        }

                        RemoveDataItemForImage(_uidImage, _clientHandle);
                    }

                    _disposed = true;
                    _clientHandle = null;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// RemoveDataItemForImage
        /// </summary>
        /// <param name="image">
        /// </param>
        /// <param name="clientHandle">
        /// </param>
        private void RemoveDataItemForImage(ImageT image, uint? clientHandle)
        {
            // A reference on the device context is held for the duration of the asynchronous
            // remove. The callback releases it before looking at the status, so each AddReference
            // here is matched by one ReleaseReference whether or not the remove succeeds.
            _deviceContext.AddReference();

            // clientHandle.Value requires a handle that has a value. Dispose checks HasValue
            // before calling, and ChangeImageSubscription calls only after an earlier image was
            // added.
            _deviceContext.DataItemStore.RemoveDataItem(
                clientHandle.Value,
                statusCode =>
                    {
                        _deviceContext.ReleaseReference();

                        if (!statusCode.IsGood())
                        {
                            // The trace uses the NodePath of the image that was passed in, so it
                            // names the removed node even if _uidImage has already moved on to a
                            // new path.
                            Trace(
                                TraceEventTypes.Warning, 
                                "Failed to remove data item for image {0}. Exception: {1}", 
                                image.NodePath, 
                                statusCode);
                        }
                    });

            // Reset the image value if this is an animated gif.
            if (_bitmap != null && _bitmap.RawFormat.Equals(ImageFormat.Gif))
            {
                // Animation is stopped while _bitmap still refers to the animated instance,
                // because StopAnimate reads its frames and passes that same instance to
                // ImageAnimator.
                StopAnimate();
            }

            // Clearing both sources blanks the view until a value arrives from the next data item.
            ImageSource = null;
            AnimatedImageSource = null;

            _bitmap = null;
            _dataItem = null;
        }

        /// <summary>
        /// Channel update handler
        /// </summary>
        /// <param name="updatedLayout">
        /// The updated layout.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// when parameter is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// on accessing after dispose
        /// </exception>
        internal override void Update(object updatedLayout)
        {
            // Layout updates that arrive after disposal are ignored, so no new data item is added
            // for a disposed view.
            if (_disposed)
            {
                return;
            }

            var uidImage = updatedLayout as ImageT;
            if (uidImage == null)
            {
                Trace(TraceEventTypes.Warning, "Layout update for image is of unexpected type {0}. ", updatedLayout.GetType());
                return;
            }

            // UpdateImage runs before base.Update, so the subscription and IsVisible already
            // reflect the new layout by the time base.Update runs.
            UpdateImage(uidImage);

            base.Update(updatedLayout);
        }

        /// <summary>
        /// Updates the image.
        /// </summary>
        /// <param name="updatedImage">
        /// Updated Image
        /// </param>
        private void UpdateImage(ImageT updatedImage)
        {
            // _uidImage is replaced before the subscription changes, so a pending DataItemAdded
            // callback compares its image against the new node path.
            var oldImage = _uidImage;
            _uidImage = updatedImage;

            // Only the first call or a node path change touches the data item store. For example,
            // an update that changes only Visibility keeps the existing subscription and image.
            if (oldImage == null || oldImage.NodePath != updatedImage.NodePath)
            {
                ChangeImageSubscription(oldImage, updatedImage);
            }

            // When the layout does not specify visibility, the image is visible. Otherwise the
            // Visibility value decides.
            IsVisible = (!updatedImage.VisibilitySpecified) || updatedImage.Visibility;

            // These notifications cover derived, setter-less properties that all read _uidImage,
            // so bindings pick up the new layout values.
            OnPropertyChanged("UidImage");
            OnPropertyChanged("ImageLinkType");
            OnPropertyChanged("IsInline");
            OnPropertyChanged("ImageAlignment");
        }

        /// <summary>
        /// Changes the image subscription.
        /// </summary>
        /// <param name="oldImage">
        /// The old Image.
        /// </param>
        /// <param name="updatedImage">
        /// The updated Image.
        /// </param>
        private void ChangeImageSubscription(ImageT oldImage, ImageT updatedImage)
        {
            // Cleanup the graph item for the old node, if we added one
            if (_dataUpdateHandlerRegistered)
            {
                // The old item's handler is unhooked first, so values for the old node can no
                // longer reach this view after the switch.
                _dataItem.DataUpdated -= OnDataUpdated;
                _dataUpdateHandlerRegistered = false;
            }

            if (oldImage != null)
            {
                if (oldImage.NodePath == updatedImage.NodePath)
                {
                    return;
                }

                // Removing the old item also stops any GIF animation and clears the image sources
                // and bitmap before the new item is requested.
                RemoveDataItemForImage(oldImage, _clientHandle);
            }

            // Add the node path 
            _clientHandle = _deviceContext.DataItemStore.AddDataItem(updatedImage.NodePath, statusCode => DataItemAdded(statusCode, updatedImage));
        }

        /// <summary>
        /// DataItemAdded
        /// </summary>
        /// <param name="statusCode">
        /// </param>
        /// <param name="addedImage">
        /// The Updated Image
        /// </param>
        private void DataItemAdded(StatusCode statusCode, ImageT addedImage)
        {
            // The add completes asynchronously, so by the time this runs the view may be disposed
            // or may point at a different node. Both cases drop the result.
            if (_disposed)
            {
                return;
            }

            // For example, if path A and then path B are set in quick succession, A's callback
            // arrives with _uidImage at B and returns here. Only B's item gets the handler.
            if (_uidImage.NodePath != addedImage.NodePath)
            {
                return;
            }

            // A failed add is only traced. The store lookup below still runs and decides whether a
            // handler is attached.
            if (!statusCode.IsGood())
            {
                Trace(
                    TraceEventTypes.Warning, 
                    "Failed to add data item for image {0}. Reason: {1}", 
                    addedImage.NodePath, 
                    statusCode);
            }

            // The item is fetched from the store by the current node path rather than passed to
            // the callback. A null result leaves the view without data updates.
            _dataItem = _deviceContext.DataItemStore[_uidImage.NodePath];
            if (_dataItem == null)
            {
                return;
            }

            // The flag is set together with the handler, so Dispose and ChangeImageSubscription
            // unhook it exactly once.
            _dataItem.DataUpdated += OnDataUpdated;
            _dataUpdateHandlerRegistered = true;
        }

        #region DataItemModel Interaction

        /// <summary>
        /// Handles the DataItem Updated Event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnDataUpdated(object sender, DataUpdateEventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            // A null value carries only a status, and the current image is left as it is.
            // Cancelled requests are expected and not traced; any other status is traced at
            // verbose level.
            if (e.Value == null)
            {
                if (e.StatusCode != StatusCode.BadRequestCancelled)
                {
                    Trace(TraceEventTypes.Verbose, "null value received for image with status:{0}.", e.StatusCode);
                }

                return;
            }

            // Values of any other data type are traced and ignored, and the current image stays.
            if (e.Value.DataType != DataType.Image)
            {
                Trace(TraceEventTypes.Verbose, "Invalid value received for Image. Expected: {0}, Actual:{1}.", DataType.Image, e.Value.DataType);
                return;
            }

            // Any running GIF animation is stopped on the old bitmap now. Once _bitmap is
            // reassigned, the old instance can no longer be passed to StopAnimate.
            if (_bitmap != null && _bitmap.RawFormat.Equals(ImageFormat.Gif))
            {
                StopAnimate();
            }

            var value = e.Value.Value as byte[];
            // A missing byte payload, or a zero-length one, clears the image instead of attempting
            // to decode it.
            if (value == null || value.Length == 0)
            {
                ImageSource = null;
                AnimatedImageSource = null;
                _bitmap = null;
                return;
            }

            try
            {
                // The payload is decoded through GDI+. The bitmap is kept in _bitmap because
                // animation steps through its frames later.
                var ms = new MemoryStream(value);
                _bitmap = new Bitmap(ms);
                // Both sources start from the same current frame. ImageSource then stays fixed,
                // while FrameUpdatedCallback rebuilds AnimatedImageSource on each frame change.
                ImageSource = CreateBitmapSourceFromBitmap(_bitmap);
                AnimatedImageSource = CreateBitmapSourceFromBitmap(_bitmap);
                if (_bitmap.RawFormat.Equals(ImageFormat.Gif))
                {
                    // StartAnimate registers the bitmap with ImageAnimator only when the GIF has
                    // more than one frame.
                    StartAnimate();
                }
            }
            catch (Exception)
            {
                // Decode or conversion failures leave no image shown instead of letting the
                // exception escape the event handler.
                ImageSource = null;
                AnimatedImageSource = null;
            }
        }

        /// <summary>
        /// Creates the bitmap source from bitmap.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap.
        /// </param>
        /// <returns>
        /// The <see cref="BitmapSource"/>.
        /// </returns>
        private static BitmapSource CreateBitmapSourceFromBitmap(Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap handle that the caller owns. The finally block
            // releases it with DeleteObject on both success and failure, so each conversion leaves
            // no GDI object behind.
            var bitMap = IntPtr.Zero;
            try
            {
                bitMap = bitmap.GetHbitmap();
                // A zero palette handle, Int32Rect.Empty and empty size options convert the whole
                // bitmap at its own size.
                return Imaging.CreateBitmapSourceFromHBitmap(
                    bitMap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                      if (bitMap != IntPtr.Zero)
                    {
                          DeleteObject(bitMap);
                    }
            }
        }

        /// <summary>
        /// Handles the FrameChanged event of the gif image.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator raises frame changes off the UI thread, so the work is queued on the
            // renderer's dispatcher. The null check there skips frames queued before the bitmap
            // was cleared.
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Return if the bit map is null
                if (_bitmap == null)
                {
                    return;
                }

                FrameUpdatedCallback();
            }));
        }

        /// <summary>
        /// Frames the updated callback.
        /// </summary>
        private void FrameUpdatedCallback()
        {
            // UpdateFrames moves each bitmap registered with ImageAnimator whose next frame is due
            // to that frame, so the conversion below captures the new frame.
            ImageAnimator.UpdateFrames();

            // Avoid possible Cross-Thread exception.
            if (AnimatedImageSource != null)
            {
                AnimatedImageSource.Freeze();
            }

            try
            {
                // A new BitmapSource is built for every frame, because each conversion takes a
                // snapshot of the bitmap's active frame.
                AnimatedImageSource = CreateBitmapSourceFromBitmap(_bitmap);
            }
            catch (Exception)
            {
                // If conversion fails, the animation is stopped so later frame events do not keep
                // failing the same way.
                StopAnimate();
                AnimatedImageSource = null;
            }
        }

        /// <summary>
        /// Starts the animate.
        /// </summary>
        private void StartAnimate()
        {
            // The frame count is read along the first frame dimension. A single-frame GIF is shown
            // statically and never registered with ImageAnimator.
            var dimension = new FrameDimension(_bitmap.FrameDimensionsList[0]);

            // Number of frames.
            int totalFrames = _bitmap.GetFrameCount(dimension);
            if (totalFrames > 1)
            {
                ImageAnimator.Animate(_bitmap, OnFrameChanged);
            }
        }

        /// <summary>
        /// Stops the animate.
        /// </summary>
        private void StopAnimate()
        {
            // This applies the same frame-count test as StartAnimate, so only bitmaps that were
            // registered are unregistered.
            var dimension = new FrameDimension(_bitmap.FrameDimensionsList[0]);

            // Number of frames.
            int totalFrames = _bitmap.GetFrameCount(dimension);
            if (totalFrames > 1)
            {
                ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
            }
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Ui Image
        /// </summary>
        public ImageT UidImage
        {
            get
            {
                return _uidImage;
            }
        }

        /// <summary>
        /// Gets the ParentViewModel
        /// </summary>
        public ILayoutViewModelBase ParentViewModel
        {
            get
            {
                return _parentLayoutViewModel;
            }
        }

        /// <summary>
        /// Gets the LayoutContext
        /// </summary>
        public UidLayoutContext LayoutContext
        {
            get
            {
                return _layoutContext;
            }
        }

        /// <summary>
        /// Returns the type of Image link this image is.
        /// </summary>
        public ImageLinkType ImageLinkType
        {
            get
            {
                // The result is None when there is no link target or DisplayOptions contains
                // DisableUi. Otherwise GetImageLinkType decides, using the parent's Access and the
                // renderer's context and specialist mode.
                if (_uidImage.Link == null || _uidImage.Link.Item == null || this.DisplayOptions.HasFlag(DisplayOptions.DisableUi))
                {
                    return ImageLinkType.None;
                }

                return GetImageLinkType(_uidImage.Link.Item);
            }
        }

        /// <summary>
        /// IsInline
        /// </summary>
        public bool IsInline
        {
            get
            {
                return _uidImage.Inline;
            }
        }

        /// <summary>
        /// ImageAlignment
        /// </summary>
        public HorizontalAlignment ImageAlignment
        {
            get
            {
                // If both flags are set, AlignLeft wins. If neither is set, the image is centered.
                if (_uidImage.AlignLeft)
                {
                    return HorizontalAlignment.Left;
                }

                if (_uidImage.AlignRight)
                {
                    return HorizontalAlignment.Right;
                }

                return HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Execute link command
        /// </summary>
        public ICommand ExecuteLinkCommand
        {
            get
            {
                return _executeLinkCommand;
            }
        }

        /// <summary>
        /// Is Visible
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                // Visibility is derived from _isVisible, so both names are raised on every set,
                // even when the value is unchanged.
                OnPropertyChanged("IsVisible");
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Visibility
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                // Hidden rather than Collapsed, so an invisible image keeps its layout space.
                return _isVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Image source
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }

            private set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Animated Image Source
        /// </summary>
        public ImageSource AnimatedImageSource
        {
            get
            {
                return _animatedImageSource;
            }

            private set
            {
                _animatedImageSource = value;
                OnPropertyChanged("AnimatedImageSource");
            }
        }

        /// <summary>
        /// Display options
        /// </summary>
        public DisplayOptions DisplayOptions
        {
            get
            {
                return _displayOptions;
            }

            set
            {
                // The setter must be called on the owner thread; VerifyAccess rejects calls from
                // any other thread.
                this.OwnerThread.VerifyAccess();

                _displayOptions = value;
                // ImageLinkType reads the DisableUi flag, so bindings to it are refreshed as well.
                OnPropertyChanged("ImageLinkType");
                OnPropertyChanged("DisplayOptions");
            }
        }
        #endregion

        #region Delegate Command interactions

        /// <summary>
        /// OnParentPropertyChanged
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="args">
        /// </param>
        private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Access matters here, because GetImageLinkType returns None in the online
            // context when the parent's Access is NONE.
            if (args.PropertyName != "Access")
            {
                return;
            }

            OnPropertyChanged("ImageLinkType");
        }

        /// <summary>
        /// CanExecuteLink
        /// </summary>
        /// <param name="parameter">
        /// </param>
        /// <returns>
        /// </returns>
        private bool CanExecuteLink(object parameter)
        {
            // The command is always enabled. ExecuteLink filters instead, by dispatching on
            // ImageLinkType.
            return true;
        }

        /// <summary>
        /// ExecuteLink
        /// </summary>
        /// <param name="parameter">
        /// </param>
        private void ExecuteLink(object parameter)
        {
            if (_uidImage.Link == null || _uidImage.Link.Item == null)
            {
                return;
            }

            // Dispatching on ImageLinkType makes the command a no-op when the UI is disabled,
            // access is NONE online, or a specialist action is used without specialist mode.
            switch (this.ImageLinkType)
            {
                case ImageLinkType.None:
                    return;

                case ImageLinkType.Window:
                case ImageLinkType.Dialog:
                    var menuReference = _uidImage.Link.Item as MenuReferenceT;
                    if (menuReference != null)
                    {
                        // The details window is given the parent itself when it is a menu layout,
                        // and otherwise the parent's Parent.
                        var parent = this._parentLayoutViewModel as MenuLayoutViewModelBase ?? this._parentLayoutViewModel.Parent;
                        // The last argument tells OpenDetailsWindow whether the link resolved to
                        // Dialog rather than Window.
                        this._rendererState.OpenDetailsWindow(this._deviceContext, parent, menuReference, this.ImageLinkType == ImageLinkType.Dialog);
                    }

                    break;

                case ImageLinkType.Action:
                    ExecuteAction();
                    break;

                case ImageLinkType.Plugin:
                    LaunchUip();
                    break;
            }
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        private void ExecuteAction()
        {
            if (_uidImage.Link != null)
            {
                var action = _uidImage.Link.Item as ActionT;
                if (action != null)
                {
                    // Disable user interactions until the action is completed.
                    bool wasUiEnabled = _rendererState.IsUiEnabled;
                    // The previous enablement is captured and then restored in the completion
                    // callback instead of being forced to true, so a UI that was already disabled
                    // stays disabled.
                    this._rendererState.IsUiEnabled = false;

                    // The action is passed as a one-element list, labelled with this view model's
                    // Label and the action's help text, as a user action.
                    _deviceContext.ExecuteAction(
                        Label, 
                        action.Help, 
                        new[] { action }, 
                        ActionType.UserAction, 
                        invocationSucceeded =>
                            {
                                // Restore the state of UI enablement.
                                this._rendererState.IsUiEnabled = wasUiEnabled;
                                return null;
                            });
                }
            }
        }

        /// <summary>
        /// Launches the UIP.
        /// </summary>
        private void LaunchUip()
        {
            if (_uidImage.Link != null)
            {
                var plugin = _uidImage.Link.Item as PluginT;
                if (plugin == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(plugin.Identifier))
                {
                    // Can not open DTM UI without a valid plugin-id.
                    return;
                }

                try
                {
                    // new Guid throws on an identifier that is not a GUID. The catch reports that,
                    // and any failure to begin opening, through the renderer's unhandled-exception
                    // event as non-terminating.
                    var dtmInstanceId = new Guid(plugin.Identifier);
                    // Opening is asynchronous, and LaunchUipFinished completes it.
                    _rendererState.DeviceInstanceUiManager.UipManager.BeginOpenDtmUi(
                        dtmInstanceId, 
                        _rendererState.Context, 
                        _rendererState.TraceLevel, 
                        _rendererState.CurrentCountry, 
                        _rendererState.CurrentCulture, 
                        LaunchUipFinished, 
                        null);
                }
                catch (Exception e)
                {
                    _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(e, false));
                }
            }
        }

        /// <summary>
        /// Launches the UIP finished.
        /// </summary>
        /// <param name="asyncResult">
        /// The async result.
        /// </param>
        private void LaunchUipFinished(IAsyncResult asyncResult)
        {
            // The completion may arrive on another thread, so EndOpenDtmUi runs on the renderer
            // dispatcher. Errors from the open surface there and are reported the same way as
            // begin failures.
            _rendererState.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        try
                        {
                            _rendererState.DeviceInstanceUiManager.UipManager.EndOpenDtmUi(asyncResult);
                        }
                        catch (Exception e)
                        {
                            _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(e, false));
                        }
                    }));
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Returns the image link type based on the item.
        /// </summary>
        /// <param name="item">
        /// Item to test for image type
        /// </param>
        /// <returns>
        /// Returns the type of image
        /// </returns>
        private ImageLinkType GetImageLinkType(object item)
        {
            // Actions are tested first, then plugins, then menu references. Any other item gives
            // None.
            var action = item as ActionT;
            if (action != null)
            {
                // Attribute H3 Table 3 - Image Viewmodel Type mapping
                if (_rendererState.Context == Context.Online)
                {
                    // This check applies only in the online context: NONE access on the parent
                    // layout or on the action itself disables the link.
                    if ((_parentLayoutViewModel != null && (_parentLayoutViewModel.Access == AccessT.NONE))
                         || (action.AccessSpecified && action.Access == AccessT.NONE))
                    {
                        return ImageLinkType.None;
                    }
                }

                // A specialist-class action is hidden from non-specialists in every context, not
                // only online.
                if (action.ClassSpecified && action.Class == ActionClassT.SPECIALIST && !_rendererState.Specialist)
                {
                    return ImageLinkType.None;
                }
                else
                {
                    return ImageLinkType.Action;
                }
            }

            if (item is PluginT)
            {
                return ImageLinkType.Plugin;
            }

            var menuReference = item as MenuReferenceT;
            if (menuReference == null)
            {
                return ImageLinkType.None;
            }

            // An unspecified style, or Dialog, EditDisplay or None, opens as a dialog. Any other
            // style opens as a window, except inside a modal layout, where it opens as a dialog.
            if ((menuReference.StyleSpecified == false || menuReference.Style == MenuStyleT.Dialog || menuReference.Style == MenuStyleT.EditDisplay || menuReference.Style == MenuStyleT.None))
            {
                return ImageLinkType.Dialog;
            }
            else
            {
                // Attribute H3 Table 3 - Image Viewmodel Type mapping
                return !this._layoutContext.IsModal ? ImageLinkType.Window : ImageLinkType.Dialog;
            }
        }
        #endregion
    }
}

/*
 * Wraps the Win32 open and save file dialogs behind an abstract base and two subclasses.
 * ShowDialog builds the native structure from the suggested name and a '|'-separated filter, lets
 * the subclass run the dialog, then turns the chosen name into a full path and a zero-based filter
 * index. A hook procedure captures the native window handle when the dialog starts, so the factory
 * can adjust other windows and Close can send WM_CLOSE to it. When the dialog returns, the factory
 * removes the dialog and restores windows unless Close forced it shut. The export subclass appends
 * a missing extension and asks before overwriting a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure.Frame;
using OpenFileName = Fdi.Ui.Common.Utilities.Win32.OpenFileName;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  internal abstract class FileDialog : IFileDialog
  {
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Stays zero until HookProc sees WM_INITDIALOG; Close and Handle depend on it being set by
    /// then.
    /// </summary>
    private IntPtr _windowHandle = IntPtr.Zero;
    private readonly IRemoteUipWindow _remoteUipWindow;
    /// <summary>
    /// This is the structure passed to the native call; its FileName and FilterIndex are read back
    /// after the call returns.
    /// </summary>
    private OpenFileName _openFileName;
    private readonly string _suggestedFileName;
    private readonly string _filter;
    private readonly int _suggestedFilterIndex;
    /// <summary>
    /// Set by Close, so that the finally block in ShowDialog skips the factory cleanup.
    /// </summary>
    private bool _forceClose = false;

    /// <summary>
    /// Used as the filter when none is given on systems that IsWinXpOrLater accepts; the bar
    /// becomes a null character during conversion.
    /// </summary>
    private const string AllFilesFilter = " |*.*";
    /// <summary>
    /// Size, in characters, of the buffer that the native dialog writes the chosen path into.
    /// </summary>
    private const int MaxFileNameLength = 256;

    protected const char FilterTokenDelimiter = '|';
    protected const char FilterExtensionDelimiter = ';';
    protected const char FileExtensionDelimiter = '.';
    protected const string AllFilesFilterExtension = "*";

    protected FileDialog(string suggestedFileName, string filter, int suggestedFilterIndex, IRemoteUipWindow remoteUipWindow, DeviceWindowFactory deviceWindowFactory, Dispatcher dispatcher)
    {
      _suggestedFileName = suggestedFileName;
      _filter = filter;
      // The native dialog counts filters from 1, so the caller's zero-based index is shifted up
      // here and back down after the dialog; for example, 0 becomes 1.
      _suggestedFilterIndex = suggestedFilterIndex + 1;
      _dispatcher = dispatcher;
      _remoteUipWindow = remoteUipWindow;
      DeviceWindowFactory = deviceWindowFactory;
    }

    public string FullyQualifiedFileName { get; private set; }

    public int SelectedFilterIndex { get; private set; }

    /// <summary>
    /// Returns true and sets FullyQualifiedFileName and SelectedFilterIndex when the user confirms.
    /// It returns false on cancel and leaves both properties unchanged.
    /// </summary>
    public bool? ShowDialog()
    {
      try
      {
        _openFileName = CreateOpenFileName();
        if (ShowDialog(_openFileName))
        {
          // Back to zero-based: a native FilterIndex of 2 becomes 1, which is also the index
          // PrepareFileName uses to look up extensions.
          var selectedFilterIndex = _openFileName.FilterIndex - 1;
          var fileName = PrepareFileName(_openFileName.FileName, selectedFilterIndex);
          // FileInfo.FullName resolves the returned name to an absolute path.
          FullyQualifiedFileName = new FileInfo(fileName).FullName;
          SelectedFilterIndex = selectedFilterIndex;
          return true;
        }
        return false;
      }
      finally
      {
        // When Close forced the dialog shut, the removal and window restoration are skipped here.
        if (!_forceClose)
        {
          DeviceWindowFactory.RemoveFileDialog(_remoteUipWindow, this);
          DeviceWindowFactory.AdjustWindowsAfterDialogWasClosed(_windowHandle);
        }
      }
    }

    /// <summary>
    /// Sends WM_CLOSE to the handle captured by HookProc and traces any exception instead of
    /// rethrowing it. _forceClose is set first, so the ShowDialog call still waiting on the native
    /// dialog skips its factory cleanup.
    /// </summary>
    internal void Close()
    {
      try
      {
        _forceClose = true;
        Win32.SendMessage(_windowHandle, Win32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
      }
      catch (Exception ex)
      {
        DeviceWindowFactory.Trace(TraceEventTypes.Error, ex.Message);
      }
    }
    internal IntPtr Handle
    {
      get { return _windowHandle; }
    }

    protected string Filter
    {
      get { return _filter; }
    }

    protected DeviceWindowFactory DeviceWindowFactory { get; private set; }

    protected abstract bool ShowDialog(OpenFileName openFileName);

    protected abstract string PrepareFileName(string fileName, int selectedFilterIndex);

    protected abstract string Title { get; }

    protected abstract int OpenFileNameFlags { get; }

    /// <summary>
    /// With no suggested file name, the dialog starts in the Personal folder with a buffer of
    /// nulls. Otherwise the buffer holds that name joined to the Personal folder path, padded with
    /// nulls, and no initial directory is given.
    /// </summary>
    private OpenFileName CreateOpenFileName()
    {
      string initialDir;
      // Only the last path segment of the suggestion is kept, so any directory it names is
      // discarded.
      var initialFileName = Path.GetFileName(_suggestedFileName);
      string fileName;
      if (string.IsNullOrEmpty(initialFileName))
      {
        // We need to explicitly initialize fileName with null characters because 
        // otherwise DLL will not able to fill it with the desired file name.
        initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        fileName = new String('\0', MaxFileNameLength);
      }
      else
      {
        initialDir = null;
        fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), initialFileName);
        // The padding gives the native dialog a writable buffer of MaxFileNameLength characters
        // behind the prefilled name.
        fileName = fileName.PadRight(MaxFileNameLength, '\0');
      }


      // FileTitle gets the suggested name and its length as buffer size, or zero when there is
      // none. Hook is set because both subclasses pass OFN_ENABLEHOOK, which makes the dialog call
      // it.
      var openFileName = new OpenFileName
      {
        StructSize = Marshal.SizeOf(typeof(OpenFileName)),

        Filter = PrepareWin32FileDialogFilterString(_filter),
        FilterIndex = _suggestedFilterIndex,

        FileName = fileName,
        MaxSizeOfFileName = MaxFileNameLength,

        FileTitle = _suggestedFileName,
        MaxSizeOfFileTitle = string.IsNullOrEmpty(_suggestedFileName) ? 0 : _suggestedFileName.Length,
        Title = Title,

        InitialDir = initialDir,

        DefaultExtenssion = null,

        Hook = HookProc,

        Flags = OpenFileNameFlags
      };

      return openFileName;
    }

    /// <summary>
    /// Runs inside the native dialog's message loop. On WM_INITDIALOG the parent of the
    /// Explorer-style hook window is the visible dialog, so its handle is stored and the factory
    /// adjusts windows before the dialog appears. Returning zero lets default processing continue.
    /// </summary>
    private IntPtr HookProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
    {
      if (msg == Win32.WM_INITDIALOG)
      {
        _windowHandle = Win32.GetParent(hWnd);
        DeviceWindowFactory.AdjustWindowsBeforeDialogIsOpened(_windowHandle);
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Converts a '|'-separated filter into the null-separated, double-null-terminated form the
    /// native dialog expects. For example, 'Text|*.txt' (10 chars) becomes a 12-char array: 'Text',
    /// a null, '*.txt', then two trailing nulls, because new array slots start as nulls.
    /// </summary>
    private static string PrepareWin32FileDialogFilterString(string filter)
    {
      if (string.IsNullOrEmpty(filter))
      {
        // Here a null or empty filter becomes the all-files filter. On older systems a null filter
        // is passed on as null, and an empty one yields just two nulls.
        if (IsWinXpOrLater())
        {
          filter = AllFilesFilter;
        }
        else
        {
          if (filter == null)
            return null;
        }
      }


      int length = filter.Length;
      var lpszFilter = new char[length + 2];
      filter.CopyTo(0, lpszFilter, 0, length);

      for (int i = 0; i < length; i++)
      {
        if (lpszFilter[i] == FilterTokenDelimiter)
        {
          lpszFilter[i] = '\0';
        }
      }

      lpszFilter[length + 1] = '\0';

      return new string(lpszFilter);
    }
    private static bool IsWinXpOrLater()
    {
      // Major version 5 and above also includes Windows 2000.
      return Environment.OSVersion.Version.Major >= 5;
    }
  }

  internal class ImportFileDialog : FileDialog
  {
    public ImportFileDialog(string suggestedFileName, string filter, int suggestedFilterIndex, IRemoteUipWindow remoteUipWindow, DeviceWindowFactory deviceWindowFactory, Dispatcher dispatcher)
      : base(suggestedFileName, filter, suggestedFilterIndex, remoteUipWindow, deviceWindowFactory, dispatcher)
    {
      Title = deviceWindowFactory.GetFormattedString("RES_IMPORTFILEDIALOG_TITLE");
      // The dialog itself requires both path and file to exist, so it rejects names that cannot be
      // opened.
      OpenFileNameFlags = Win32.OFN_PATHMUSTEXIST | Win32.OFN_EXPLORER | Win32.OFN_FILEMUSTEXIST | Win32.OFN_ENABLESIZING | Win32.OFN_HIDEREADONLY | Win32.OFN_ENABLEHOOK;
    }

    protected override bool ShowDialog(OpenFileName openFileName)
    {
      return Win32.GetOpenFileName(openFileName);
    }
    protected override string PrepareFileName(string fileName, int selectedFilterIndex)
    {
      // The open dialog returns the selected name unchanged.
      return fileName;    
    }

    protected override string Title { get; }
    protected override int OpenFileNameFlags { get; }
  }

  internal class ExportFileDialog : FileDialog
  {
    public ExportFileDialog(string suggestedFileName, string filter, int suggestedFilterIndex, IRemoteUipWindow remoteUipWindow, DeviceWindowFactory deviceWindowFactory, Dispatcher dispatcher)
      : base(suggestedFileName, filter, suggestedFilterIndex, remoteUipWindow, deviceWindowFactory, dispatcher)
    {
      Title = deviceWindowFactory.GetFormattedString("RES_EXPORTFILEDIALOG_TITLE");
      // No overwrite-prompt flag is set; ShowDialog below asks through the factory instead.
      OpenFileNameFlags = Win32.OFN_EXPLORER | Win32.OFN_CREATEPROMPT | Win32.OFN_NOTESTFILECREATE | Win32.OFN_ENABLESIZING | Win32.OFN_HIDEREADONLY | Win32.OFN_ENABLEHOOK;
    }

    /// <summary>
    /// Repeats the base class's extension step so that the existence check looks at the name that
    /// will actually be returned. A No answer to the overwrite question is reported as a cancel.
    /// </summary>
    protected override bool ShowDialog(OpenFileName openFileName)
    {
      if(Win32.GetSaveFileName(openFileName))
      {
        var selectedFilterIndex = openFileName.FilterIndex - 1;
        var fileName = PrepareFileName(openFileName.FileName, selectedFilterIndex);
        if (!File.Exists(fileName) || ShowOverwritePrompt(fileName) == MessageBoxResult.Yes)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Appends the selected filter's first extension unless the filter or name is empty, the
    /// pattern is all files, or the name already ends in one of its extensions. With
    /// 'Text|*.txt;*.log' and index 0, 'report' becomes 'report.txt', while 'report.LOG' is kept
    /// because the comparison is lowercase.
    /// </summary>
    protected override string PrepareFileName(string fileName, int selectedFilterIndex)
    {
      if (string.IsNullOrEmpty(Filter) || string.IsNullOrEmpty(fileName))
      {
        return fileName;
      }
      
      var extenssions = GetExtenssions(selectedFilterIndex);
      if (extenssions.Length == 0 || (extenssions.Length == 1 && extenssions[0] == AllFilesFilterExtension))
      {
        return fileName;
      }

      // Splitting on every dot and taking the last token tests only the final extension; a name
      // without a dot gives one token and always gets an extension appended.
      var providedFileNameTokens = fileName.Split(new[] {FileExtensionDelimiter});
      if (providedFileNameTokens.Length > 1 && extenssions.Contains(providedFileNameTokens.Last().ToLowerInvariant()))
      {
        return fileName;
      }

      return fileName + FileExtensionDelimiter + extenssions[0];
    }

    /// <summary>
    /// Tokens alternate description and pattern, so pattern i is token 2i+1; index 1 reads token 3.
    /// Empty entries are removed before indexing, and an index past the last pair throws.
    /// </summary>
    private string[] GetExtenssions(int filterIndex)
    {
      var filterTokens = Filter.Split(new[]{FilterTokenDelimiter}, StringSplitOptions.RemoveEmptyEntries);
      var targetTokenIndex = filterIndex * 2 + 1;
      if (targetTokenIndex >= filterTokens.Length)
      {
        throw new InvalidOperationException("Invalid filter index");
      }

      var actualTokens = filterTokens[targetTokenIndex].Split(new char[] {FilterExtensionDelimiter});
      
      var result = new System.Collections.Generic.List<string>();
      foreach(var token in actualTokens)
      {
        // Each pattern contributes the lowercased text after its last dot: '*.TXT' gives 'txt',
        // and '*.*' gives '*', which PrepareFileName treats as all files. A pattern without a dot
        // adds nothing.
        var indexOfDot = token.LastIndexOf(FileExtensionDelimiter);
        if (indexOfDot >= 0)
        {
          result.Add(token.Substring(indexOfDot+1, token.Length - (indexOfDot+1)).ToLowerInvariant());
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Starts the factory's asynchronous message box, then blocks in a nested dispatcher frame that
    /// keeps the UI thread pumping until the callback clears Continue. Failures to start or finish
    /// the box are traced.
    /// </summary>
    private MessageBoxResult ShowOverwritePrompt(string fileName)
    {
      var dispatcherFrame = new DispatcherFrame();
      // No is the answer whenever the callback cannot obtain a result or the box fails to start.
      var result = MessageBoxResult.No;
      try
      {
        DeviceWindowFactory.BeginShowMessageBox(MessageBoxKind.FileOverwirtePrompt, MessageBoxImage.Warning, MessageBoxButton.YesNo, null, new[] {fileName}, delegate(IAsyncResult asyncResult)
                                                                                                                                                 {
                                                                                                                                                   try
                                                                                                                                                   {
                                                                                                                                                     result = DeviceWindowFactory.EndShowMessageBox(asyncResult);
                                                                                                                                                   }
                                                                                                                                                   catch (Exception e)
                                                                                                                                                   {
                                                                                                                                                     DeviceWindowFactory.Trace(TraceEventTypes.Error, "Host failed to show message box: " + e.Message);
                                                                                                                                                   }
                                                                                                                                                   dispatcherFrame.Continue = false;
                                                                                                                                                 }, null);
      }
      catch (Exception e)
      {
        DeviceWindowFactory.Trace(TraceEventTypes.Error, "Host failed to show message box: " + e.Message);
        return MessageBoxResult.No;
      }
      Dispatcher.PushFrame(dispatcherFrame);
      return result;
    }

    protected override string Title { get; }
    protected override int OpenFileNameFlags { get; }
  }
}

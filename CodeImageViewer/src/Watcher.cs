/*
 * Finds the active window, records the foreground window's title, and lists the child windows of a
 * preview handle through EnumChildWindows, passing the result list to the callback as a pinned
 * GCHandle. When the active window is one of those children, it reads the rectangle of the tracked
 * keyboard handle and raises TabTipChanged. The default handler stores that rectangle in
 * RectangularForWindow and trims the title list to its last entry. GetCurrentActiveWindow must run
 * before the preview handle is resolved, because it sets _currentHandle and _tabtipHandle, which
 * AddPreviewWindow and the child scan read through shared fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace CodeImageViewer
{
    internal class Watcher
    {
        /// <summary>
        /// Collects root visual names from GetCurrentActiveWindow and preview names from the child
        /// scan; the TabTipChanged handler cuts it back to its last entry.
        /// </summary>
        List<string> m_Titles = new List<string>();
        List<IntPtr> _handles;
        bool _isRunning;
        string _preview;
        IntPtr _previewHandle;
        IntPtr _currentHandle;
        IntPtr _tabtipHandle;
        uint _threadIdToMainWindow;
        bool _tabtipVisible;

        string _currentWindowTitle = string.Empty;
        /// <summary>
        /// Buffer length passed to GetWindowText, so titles longer than 255 characters come back
        /// truncated.
        /// </summary>
        int nChars = 256;
        bool _isChecking;
        /// <summary>
        /// Holds the registered message id; zero means not yet registered, so WndProc registers it
        /// on the next message.
        /// </summary>
        public uint queryCancelAutoPlay;

        event EventHandler<TabTipEventArgs> TabTipChanged;
        event EventHandler<RDPSessionEventArgs> RDPSessionChanged;

        public Watcher()
        {
        }

        public ApiHelper.RECT RectangularForWindow { get; set; }
        ApiHelper.RECT _tabtipRect;
        HwndSource src;
        const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Pins the list so the static callback signature can recover it from lParam; the finally
        /// block frees the handle even if enumeration throws, and a window with no children yields
        /// an empty list.
        /// </summary>
        public List<IntPtr> GetAllChildHandles(IntPtr handle)
        {
            List<IntPtr> childHandles = new List<IntPtr>();

            GCHandle gcChildhandlesList = GCHandle.Alloc(childHandles);
            IntPtr pointerChildHandlesList = GCHandle.ToIntPtr(gcChildhandlesList);

            try
            {
                ApiHelper.EnumWindowProc childProc = new ApiHelper.EnumWindowProc(EnumWindow);

                ApiHelper.EnumChildWindows(handle, childProc, pointerChildHandlesList);
            }
            finally
            {
                gcChildhandlesList.Free();
            }

            return childHandles;
        }
        /// <summary>
        /// Takes the child close path only when the preview window has children, then posts
        /// WM_CLOSE to the active window and clears the message id so it is registered again later.
        /// </summary>
        public void CloseWindow(string name)
        {
            IntPtr currentWindow = GetCurrentActiveWindow();
            if (GetChildHandlesForWnd(currentWindow) > 0)
            {
                CloseChildWindow(currentWindow);
            }

            ApiHelper.PostMessage(currentWindow, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            queryCancelAutoPlay = 0;
        }
        private void CloseChildWindow(IntPtr currentWindow)
        {
            int childCount = GetChildHandlesForWnd(currentWindow, true);
        }
        /// <summary>
        /// Returning true keeps EnumChildWindows going; false stops enumeration when the pinned
        /// list is no longer reachable.
        /// </summary>
        private bool EnumWindow(IntPtr hWnd, IntPtr lParam)
        {
            GCHandle gcChildhandlesList = GCHandle.FromIntPtr(lParam);

            if (gcChildhandlesList.Target == null)
            {
                return false;
            }

            List<IntPtr> childHandles = gcChildhandlesList.Target as List<IntPtr>;
            childHandles.Add(hWnd);

            return true;
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Registers the message lazily on the first call and again after each reset to zero.
            if (queryCancelAutoPlay == 0)
            {
                queryCancelAutoPlay = ApiHelper.RegisterWindowMessage("QueryCancelAutoPlay");
            }

            if (msg == queryCancelAutoPlay)
            {
                ApiHelper.SetWindowLong(hWnd, 0, 0);
                queryCancelAutoPlay = 0;

                return IntPtr.Zero;
            }
            else
            {
                return new IntPtr(msg);
            }
        }

        /// <summary>
        /// GetActiveWindow only sees windows of the calling thread's queue; the title check below
        /// decides whether the foreground window and focused window become the tracked handles.
        /// </summary>
        internal IntPtr GetCurrentActiveWindow()
        {
            IntPtr hwnd = ApiHelper.GetActiveWindow();

            if (hwnd != IntPtr.Zero)
            { 
                string s = HwndSource.FromHwnd(hwnd)?.RootVisual.ToString();

                int nChars = 256;
                m_Titles.Add(s);

                _threadIdToMainWindow = ApiHelper.GetWindowThreadProcessId(hwnd, out uint mainWindowProcID);

                IntPtr tempWndFocus = ApiHelper.GetFocus();
                ApiHelper.SetFocus(tempWndFocus);
                IntPtr wndForeground = ApiHelper.GetForegroundWindow();
                StringBuilder strBuilder = new StringBuilder(nChars);
                ApiHelper.GetWindowText(wndForeground, strBuilder, nChars);
                _currentWindowTitle = strBuilder.ToString();

                // Cleared first so handles from an earlier call never survive when the foreground
                // title no longer matches.
                _currentHandle = IntPtr.Zero;
                _tabtipHandle = IntPtr.Zero;
                if (_currentWindowTitle == "Code Image Viewer")
                {
                    _currentHandle = wndForeground;
                    _tabtipHandle = tempWndFocus;
                }
            }

            return hwnd;
        }

        /// <summary>
        /// Resolves the preview handle through a fallback chain: the editor window by class and
        /// title, then the handle captured by GetCurrentActiveWindow, then a CoreWindow titled
        /// name; e.g. with no editor window and a non-matching title, both earlier steps give zero
        /// and the CoreWindow lookup runs.
        /// </summary>
        public void AddPreviewWindow(string name)
        {
            IntPtr currentWindow = GetCurrentActiveWindow();
            _preview = name;
            _previewHandle = ApiHelper.FindWindow("CodeImageViewer.MainWindow", "Code Image Editor");
            if (_previewHandle == IntPtr.Zero)
            {
                _previewHandle = _currentHandle;
            }

            if (_previewHandle == IntPtr.Zero)
            {
                _previewHandle = ApiHelper.FindWindow("Windows.UI.Core.CoreWindow", name);
            }

            // With no children under the preview, the CoreWindow lookup is repeated and
            // CheckCurrentWindow raises the event directly.
            if (GetChildHandlesForWnd(currentWindow) == 0)
            {
                _previewHandle = ApiHelper.FindWindow("Windows.UI.Core.CoreWindow", name);
                CheckCurrentWindow();
            }

        }


        /// <summary>
        /// Children are always taken from _previewHandle; currentWnd is only matched against them,
        /// and the return value is the child count whether or not a match occurs.
        /// </summary>
        private int GetChildHandlesForWnd(IntPtr currentWnd, bool closeChildren = false)
        {
            int childCount = 0;
            _handles = GetAllChildHandles(_previewHandle);
            if (_handles != null)
            {
                childCount = _handles.Count;
            }

            foreach (IntPtr ptrChild in _handles)
            {
                if (ptrChild == currentWnd)
                {
                    if (closeChildren)
                    {
                        ApiHelper.SetFocus(ApiHelper.GetFocus());
                        ApiHelper.GetForegroundWindow();
                    }
                    bool visibleTouchKbd = true;
                    uint tabtipKBDProcessID;
                    ApiHelper.GetWindowThreadProcessId(ptrChild, out tabtipKBDProcessID);
                    _tabtipVisible = visibleTouchKbd;
                    TabTipEventArgs tabTipArgs = new TabTipEventArgs() { Visible = _tabtipVisible };
                    if (IntPtr.Zero != _tabtipHandle)
                    {
                        ApiHelper.GetWindowRect(_tabtipHandle, ref _tabtipRect);
                    }

                    _tabtipRect.Top = 500;
                    tabTipArgs.Rect = _tabtipRect;



                    ApiHelper.RECT testRect;
                    testRect = new ApiHelper.RECT();
                    ApiHelper.GetWindowRect(_tabtipHandle, ref testRect);

                    ApiHelper.SetFocus(ApiHelper.GetFocus());

                    IntPtr wndForeground = ApiHelper.GetForegroundWindow();
                    StringBuilder stringBuilder = new StringBuilder(nChars);
                    ApiHelper.GetWindowText(wndForeground, stringBuilder, nChars);
                    _currentWindowTitle = stringBuilder.ToString();

                    // Replaces the rectangle set above, so listeners get the freshly read
                    // rectangle of _tabtipHandle.
                    tabTipArgs.Rect = testRect;

                    OnTabTipChanged(tabTipArgs);
                     m_Titles.Add(_preview);
                }
            }
            return childCount;

        }
        /// <summary>
        /// Attaches the default handler on the first raise when nothing else subscribes, so
        /// RectangularForWindow is updated on every raise.
        /// </summary>
        protected virtual void OnTabTipChanged(TabTipEventArgs e)
        {
            if (TabTipChanged == null)
            {
                TabTipChanged += Watcher_TabTipChanged;
            }
            TabTipChanged?.Invoke(this, e);
        }

        void Watcher_TabTipChanged(object sender, TabTipEventArgs e)
        {


            if (sender is Watcher)
            {
                var rect = e.Rect;
                var visible = e.Visible;
              
                RectangularForWindow = rect;
               
                // E.g. titles ["A","B","C"] become ["C"].
                string AppWindowName = m_Titles[m_Titles.Count - 1];
                m_Titles.Clear();
                m_Titles.Add(AppWindowName);
            }
        }

        /// <summary>
        /// Attaches this thread's input to the thread owning ApiHelper.Handle so the cross-thread
        /// SetFocus call works, and detaches afterward only when the attach succeeded.
        /// </summary>
        public void FocusWindow()
        {
            IntPtr mainWindowHandle = ApiHelper.Handle;
            uint threadIdThatCreatesWindow;
            threadIdThatCreatesWindow = ApiHelper.GetWindowThreadProcessId(mainWindowHandle, out uint _);

            bool attachedThreadInput = ApiHelper.AttachThreadInput(ApiHelper.GetCurrentThreadId(),
                threadIdThatCreatesWindow, true);
            if (attachedThreadInput)
            {
                ApiHelper.SetFocus(mainWindowHandle);
               
                ApiHelper.AttachThreadInput(ApiHelper.GetCurrentThreadId(),
                threadIdThatCreatesWindow, false);

            }
        }
        /// <summary>
        /// Loops over titles, but the loop bound reads m_Titles.Count live: after the first raise
        /// the handler trims the list to one entry, so i=1 &lt; 1 ends it. An empty list raises
        /// nothing.
        /// </summary>
        private void CheckCurrentWindow()
        {
            TabTipEventArgs tabTipArgs = new TabTipEventArgs() { Visible = true};
              int count = m_Titles.Count;
              for (int i = 0; i < m_Titles.Count; i++)
              {
                  string s = m_Titles[i];
                 
                  // Makes both handles agree and prefers a nonzero preview handle; e.g. preview 0
                  // and tab tip H makes preview H.
                  if (_tabtipHandle != _previewHandle && _previewHandle != IntPtr.Zero)
                  {
                      _tabtipHandle = _previewHandle;
                  }
                  else
                  {
                      _previewHandle = _tabtipHandle;
                  }

                  if (IntPtr.Zero != _tabtipHandle)
                  {
                    ApiHelper.GetWindowRect(_tabtipHandle, ref _tabtipRect);
                  }

                  tabTipArgs.Rect = _tabtipRect;
                  ApiHelper.RECT testRect;
                  testRect = new ApiHelper.RECT();
                  ApiHelper.GetWindowRect(_tabtipHandle, ref testRect);

                  tabTipArgs.Rect = testRect;

                  OnTabTipChanged(tabTipArgs);

               }
        }
    }
}

/*
 * Checks for, downloads and launches a product patch from a small window. On load the window
 * places itself above the taskbar and asks the update service for patches on a BackgroundWorker.
 * If a patch is offered, it starts a native download job and, while the job is active, a second
 * worker polls its progress; a finished job is finalized, and PatchInstaller.exe is copied and
 * started before the window closes. The State dependency property holds the shared state that
 * button clicks, closing and worker completions all branch on. The fields inCancelConfirm and
 * bIsWorkerThreadChecking decide which path starts the install.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.IO;

using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;
using System.ServiceModel;

using System.Threading;

using PatchDownloader.Services;
using PatchDownloader.Utilities;
using System.ServiceModel.Description;

using System.Diagnostics;


namespace QuadaRo.Updates.UI.PatchDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region DLLImport for Taskbar notifier
        /// <summary>
        /// Shell appbar API. For ABM_GETTASKBARPOS it fills the struct's edge and rectangle; for
        /// ABM_GETSTATE it returns the taskbar state flags.
        /// </summary>
        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// The values follow declaration order and match the shell message ids, so ABM_GETSTATE is
        /// 4 and ABM_GETTASKBARPOS is 5.
        /// </summary>
        enum ABMsg : int
        {
            ABM_NEW = 0,
            ABM_REMOVE,
            ABM_QUERYPOS,
            ABM_SETPOS,
            ABM_GETSTATE,
            ABM_GETTASKBARPOS,
            ABM_ACTIVATE,
            ABM_GETAUTOHIDEBAR,
            ABM_SETAUTOHIDEBAR,
            ABM_WINDOWPOSCHANGED,
            ABM_SETSTATE
        }
        /// <summary>
        /// Native edge codes: left 0, top 1, right 2, bottom 3.
        /// </summary>
        enum ABEdge : int
        {
            ABE_LEFT = 0,
            ABE_TOP,
            ABE_RIGHT,
            ABE_BOTTOM
        }

        /// <summary>
        /// Flag values: auto-hide is 1 and always-on-top is 2, so 3 is both together.
        /// </summary>
        enum ABState : int
        {
            ABS_MANUAL = 0,
            ABS_AUTOHIDE = 1,
            ABS_ALWAYSONTOP = 2,
            ABS_AUTOHIDEANDONTOP = 3
        }

        /// <summary>
        /// Sequential layout keeps the field order that the native call expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// This managed enum is numbered differently from ABEdge (Bottom is 0 here, while
        /// ABE_BOTTOM is 3), so GetTaskBarInfo maps the values with a switch instead of a cast.
        /// </summary>
        enum TaskBarEdge
        {
            Bottom,
            Top,
            Left,
            Right
        }


        /// <summary>
        /// Queries the shell twice, with a fresh struct for each message, and returns the edge, the
        /// taskbar rectangle and whether it auto-hides. Unknown edge codes leave the default of
        /// Bottom, and unknown state values leave autoHide false.
        /// </summary>
        private void GetTaskBarInfo(out TaskBarEdge taskBarEdge, out RECT box, out bool autoHide)
        {
            APPBARDATA abd = new APPBARDATA();

            taskBarEdge = TaskBarEdge.Bottom;
            autoHide = false;

            SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref abd);
            switch (abd.uEdge)
            {
                case (int)ABEdge.ABE_BOTTOM: taskBarEdge = TaskBarEdge.Bottom; break;

                case (int)ABEdge.ABE_TOP: taskBarEdge = TaskBarEdge.Top; break;

                case (int)ABEdge.ABE_LEFT: taskBarEdge = TaskBarEdge.Left; break;

                case (int)ABEdge.ABE_RIGHT: taskBarEdge = TaskBarEdge.Right; break;
            }
            // The rectangle is copied out before abd is reset for the second query.
            box = abd.rc;
            abd = new APPBARDATA();

            uint uState = SHAppBarMessage((int)ABMsg.ABM_GETSTATE, ref abd);

            // Any state value other than 0 to 3 matches no case, so autoHide keeps its initial
            // false.
            switch (uState)
            {
                case (int)ABState.ABS_AUTOHIDE: autoHide = true; break;
                case (int)ABState.ABS_AUTOHIDEANDONTOP: autoHide = true; break;
                case (int)ABState.ABS_ALWAYSONTOP: autoHide = false; break;
                case (int)ABState.ABS_MANUAL: autoHide = false; break;
            }
        }

      
        #endregion

        #region Member Fields
        //check update thread
        BackgroundWorker serviceCall = null;
      

        /// <summary>
        /// The result of the update check, written by serviceCall_DoWork on the worker thread and
        /// read on the UI thread once the worker completes; null means no patch was offered.
        /// </summary>
        UpdateInfo patch;

        /// <summary>
        /// Created only when the download job is active. Cancel_Button_Click dereferences it only
        /// in the PatchDownloading state, which downloadPatch sets right after creating it.
        /// </summary>
        BackgroundWorker dnldWorker = null;
        /// <summary>
        /// Job id returned by TSPatchDownload. The polling worker, checkPatchFinalStatus and
        /// logPatchError all pass it back to the native calls.
        /// </summary>
        string jobGuid;

        string _downloadError;

        /// <summary>
        /// Set in MainWindow_Loaded from the product code. It is both the download target and the
        /// folder the installer is copied to and run from.
        /// </summary>
        string downloadFolder = null;

        /// <summary>
        /// Full local path of the patch file, built in downloadPatch and passed to the installer as
        /// its /f argument.
        /// </summary>
        string downloadPath = null;

        /// <summary>
        /// True only while the cancel confirmation dialog is open. It stops
        /// dnldWorker_RunWorkerCompleted from launching the install behind the dialog, so the
        /// dialog's outcome can decide instead.
        /// </summary>
        bool inCancelConfirm = false;
        
        #endregion

        #region DependencyPropertyDefinitions
        public static DependencyProperty DownloadErrorProperty =
            DependencyProperty.Register("DownloadError", typeof(string), typeof(MainWindow), new FrameworkPropertyMetadata(""));


        public static DependencyProperty IsErrorProperty =
            DependencyProperty.Register("IsError", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// True while dnldWorker is polling an active job. serviceCall_RunWorkerCompleted then
        /// leaves the install to the worker's completion handler.
        /// </summary>
        bool bIsWorkerThreadChecking = false;

        public static DependencyProperty IsServerErrorProperty = DependencyProperty.Register("IsServerError", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Registered in the static constructor so its metadata can carry the change callback; the
        /// default is DisplayState.Started.
        /// </summary>
        public static DependencyProperty StateProperty;

        public string DownloadError
        {
            get { return (string)GetValue(DownloadErrorProperty); }
            set
            {
                SetValue(DownloadErrorProperty, value);
            }
        }

        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public bool IsServerError
        {
            get { return (bool)GetValue(IsServerErrorProperty); }
            set
            {
                SetValue(IsServerErrorProperty, value);
            }
        }

        public DisplayState State
        {
            get { return (DisplayState)GetValue(StateProperty); }
            set
            {
                SetValue(StateProperty, value);
            }
        }
        #endregion


        #region Constructor
        static MainWindow()
        {

            // Started is the default, so the Closing guard is active from the moment the window
            // exists.
            PropertyMetadata stateMetaData = new PropertyMetadata(DisplayState.Started, OnStateChanged);
            StateProperty = DependencyProperty.Register("State", typeof(DisplayState), typeof(MainWindow), stateMetaData);
        }

        #region Window Constructor and Handlers


        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
          
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
        }
        #endregion

        #endregion

        #region Event Handlers

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayState newDisplayState = (DisplayState)e.NewValue;
        }

        /// <summary>
        /// Refuses to close before the update check has returned (Started or ServiceCall). Once the
        /// state moves on, Close() calls from any handler go through.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((State == DisplayState.Started) ||
                (State == DisplayState.ServiceCall))
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// The same button means Cancel while downloading, OK after the up-to-date message, and
        /// close in every other state, such as after an error or a service failure.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (State == DisplayState.PatchDownloading) //Cancel-Continue clicked
            {
                // Set before the modal dialog so that a download finishing while the dialog is
                // open does not start the install on its own.
                inCancelConfirm = true;

                CancelConfirm cconf = new CancelConfirm();

                cconf.Owner = this; //for modality
                // The shade overlays dim the window for as long as ShowDialog blocks, and are
                // collapsed again once it returns.
                contentShade.Visibility = Visibility.Visible;
                buttonShade.Visibility = Visibility.Visible;


                bool? res = cconf.ShowDialog();
                contentShade.Visibility = Visibility.Collapsed;
                buttonShade.Visibility = Visibility.Collapsed;
 
                if (res != null)
                {
                    if (res == false)
                    {
                        // If the worker is still polling, CancelAsync only raises a flag. The loop
                        // sees it within about one second, and dnldWorker_RunWorkerCompleted then
                        // sets PatchInstallCancelled and closes.
                        if (dnldWorker.IsBusy)
                        {
                            dnldWorker.CancelAsync();
                        }
                        else
                        {
                            // The worker has already finished, so there is no completion handler
                            // left to close the window; this branch closes it directly.
                            State = DisplayState.PatchInstallCancelled;
                            Close();
                        }

                    }
                    else
                    {
                        // A download that succeeded while the dialog was open had its install held
                        // back by inCancelConfirm, so it is started here. If it ended in error
                        // instead, the button already reads OK, and the next click closes.
                        if (State == DisplayState.PatchDownloadSuccess)
                        {
                            installPatch();
                        }
                    }
                }
                inCancelConfirm = false;
                return;
            }
            else if (State == DisplayState.NoPatchAvailable)//OK Clicked
            {

                // The restart box is shown and pre-checked only in the up-to-date path of
                // serviceCall_RunWorkerCompleted.
                if (restartCheck.IsChecked.GetValueOrDefault() == true)
                {
                    string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    string sFile = Path.Combine(baseDirectory, "ORPlat.exe");

                    if (File.Exists(sFile))
                    {
                        // The app's mutex is released before ORPlat.exe from the application
                        // folder is started, and the window then closes at the bottom of the
                        // method.
                        Process proc = new Process();
                        proc.StartInfo.FileName = sFile;
                        (Application.Current as App).ReleaseMutex();
                        proc.Start();
                    }
                    else
                    {
                        MessageBox.Show("Could not find the program");
                    }

                }
            }

            Close();
        }

        /// <summary>
        /// Also called directly from MainWindow_Loaded, so the check starts without user input. The
        /// main button stays disabled until the service call completes.
        /// </summary>
        private void UpdateContinue_Click(object sender, RoutedEventArgs e) //Check For Product Updates-Continue clicked
        {
            CCGrid.Visibility = Visibility.Collapsed;
            loadingbar.Visibility = Visibility.Visible;

            titleText.Text = FindResource("checkingTitle") as string;
            mainText.Text = FindResource("checkingMain") as string;

            mainText1.Visibility = Visibility.Collapsed;

            mainButton.Visibility = Visibility.Visible;
            mainButton.IsEnabled = false;
            // A fresh worker is created for each check; it does not support cancellation, so the
            // call always runs to completion or error.
            serviceCall = new BackgroundWorker();
            serviceCall.DoWork += new DoWorkEventHandler(serviceCall_DoWork);
            serviceCall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(serviceCall_RunWorkerCompleted);
            serviceCall.WorkerSupportsCancellation = false;
            serviceCall.RunWorkerAsync();
            // State is set after RunWorkerAsync, but the completion handler is marshalled to this
            // UI thread and cannot run until this method returns, so ServiceCall is always set
            // first.
            State = DisplayState.ServiceCall;
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.SizeAll;

            try
            {
                // DragMove throws InvalidOperationException when the left mouse button is not
                // down; the catch only restores the cursor.
                DragMove();
            }
            catch (InvalidOperationException)    //Explicit Catch
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

        }

        private void Title_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {         
            // Without a download folder the window cannot work, so the exception is thrown out of
            // the Loaded handler.
            downloadFolder = Utility.GetPatchInstallFolder((Application.Current as App).PRODUCT_CODE);

            if (string.IsNullOrEmpty(downloadFolder))
            {
                throw new Exception("No patch download folder");
            }

            TaskBarEdge taskBarEdge;
            RECT rc;
            bool autoHide;
            GetTaskBarInfo(out taskBarEdge, out rc, out autoHide);

            // Bottom taskbar at rc (0,1040)-(1920,1080) with a 400x200 window: left = 0 + (1920 -
            // 0 - 400) / 2 = 760 and top = 1040 - 200 = 840, so the window ends at (759, 839). An
            // auto-hidden bar uses rc.bottom, giving top 880 and then 879.
            double left;
            int top;
            if (taskBarEdge != TaskBarEdge.Bottom)
            {
                // For any other edge, the window is centred across the primary screen width with
                // its bottom on the screen's bottom edge.
                double desktopWidth = SystemParameters.PrimaryScreenWidth;
                left = (desktopWidth - this.Width) / 2;
                top = (int)(SystemParameters.PrimaryScreenHeight - this.Height);
            }
            else
            {
                left = rc.left + (rc.right - rc.left - this.Width) / 2;
                top = (autoHide ? rc.bottom : rc.top) - (int)this.Height;
            }
            this.Left = (int)left - 1;
            this.Top = top - 1;
            
            UpdateContinue_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Runs on the worker thread. Any exception from the service call ends up in e.Error of the
        /// completion handler.
        /// </summary>
        private void serviceCall_DoWork(object sender, DoWorkEventArgs e)
        {
            patch = checkForPatch();
        }

        /// <summary>
        /// Returns the first entry of the service's list, or null when the list is null or empty.
        /// The client is disposed by the using block even when GetLatest throws.
        /// </summary>
        private UpdateInfo checkForPatch()
        {
            UpdateInfo result = null;

            // The RTM key from the Patching section of the app's ini is passed straight to the
            // service as one of the query arguments.
            string sPatchingRTM = (Application.Current as App).Ini["Patching", "RTM"];
            using (UpdateServiceClient client = new UpdateServiceClient())
            {
                
                List<UpdateInfo> updates = client.GetLatest(10, 9, "", 
                                                        sPatchingRTM , 
                                                        (Application.Current as App).CURRENT_VERSION);

                if (updates != null && updates.Count > 0)
                {
                    result = updates[0];
                }

            }
            return result;
        }

        private void serviceCall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The button is re-enabled whatever the outcome, because every following state needs
            // it to act as OK or Cancel.
            mainButton.IsEnabled = true;

            if (e.Error == null)
            {
                // A null patch means up to date; any offered patch moves straight into
                // downloadPatch.
                State = (patch == null) ? DisplayState.NoPatchAvailable : DisplayState.PatchAvailable;

                if (State == DisplayState.PatchAvailable)
                {
                    titleText.Text = FindResource("downloadingTitle") as string;
                    mainText.Text = FindResource("downloadingMain") as string;

                    downloadPatch();
                }
                else
                {
                    titleText.Text = FindResource("uptodateTitle") as string;
                    mainText.Text = FindResource("uptodateMain") as string;

                    mainButton.Content = "OK";
                    loadingbar.IsIndeterminate = false;
                    loadingbar.Maximum = 100;
                    loadingbar.Minimum = 0;
                    loadingbar.Value = 100;
                    loadingbar.Visibility = Visibility.Visible;
                    restartCheck.Visibility = Visibility.Visible;
                    restartCheck.IsChecked = true; 

                }
            }
            else
            {
                // Service failures set both error flags; State ServiceError matches no special
                // branch in Cancel_Button_Click, so clicking OK just closes.
                IsError = true;
                IsServerError = true;
                State = DisplayState.ServiceError;
                mainButton.Content = "OK";
            }

            // Covers a download that finished synchronously inside downloadPatch: no polling
            // worker ran, and checkPatchFinalStatus has already set PatchDownloadSuccess. When the
            // worker is polling, its completion handler starts the install instead.
            if(!bIsWorkerThreadChecking &&
               State == DisplayState.PatchDownloadSuccess && 
               !inCancelConfirm)
            {
                installPatch();
            }
        }

        /// <summary>
        /// Starts the download, or installs a file already present. Errors set PatchDownloadError
        /// and turn the button into OK. The success path is reached only through
        /// checkPatchFinalStatus, here or in the worker's completion handler.
        /// </summary>
        private void downloadPatch()
        {
            Uri downloadUri;

            try
            {
                // A missing or malformed patch URL makes the Uri constructor throw. The catch
                // turns that into a download error instead of an unhandled exception.
                downloadUri = new Uri(patch.URL);
            }
            catch
            {
                State = DisplayState.PatchDownloadError;
                IsError = true;
                mainButton.Content = "OK";
                return;
            }

            // The file name is the last URI segment: a path of /patches/fix.msp has the segments
            // "/", "patches/" and "fix.msp", giving downloadFolder\fix.msp.
            downloadPath = System.IO.Path.Combine(downloadFolder, downloadUri.Segments[downloadUri.Segments.Length - 1]);

            // An existing file with that name is treated as already downloaded and installed at
            // once, without any job or status check.
            if (File.Exists(downloadPath))
            {
                State = DisplayState.PatchAlreadyDownloaded;
                installPatch();
                return;
            }
            
            char[] szPatchJobGuid = new char[64];
            string sBITSGroup = "TS_{3FE62434-C47D-44eb-B860-243E13FF5426}"; //GUID to group BITS jobs together

            // The native call writes the job id into the 64-char buffer, which is then turned into
            // a string. The group string is passed as given and not interpreted here.
            bool tsPatchDownload = NativeMethods.TSPatchDownload(szPatchJobGuid, szPatchJobGuid.Length, downloadUri.ToString(), downloadPath, sBITSGroup, true);
            if (tsPatchDownload)
            {
                jobGuid = Utility.StringFromCharBuffer(szPatchJobGuid);

                PatchJobState tsPatchStatus = (PatchJobState)NativeMethods.TSPatchStatus(jobGuid);

                // A job that is no longer active right after being created is checked for its
                // final status at once, on the UI thread.
                if (tsPatchStatus != PatchJobState.TSPATCH_ACTIVE)
                {
                    checkPatchFinalStatus();
                    bIsWorkerThreadChecking = false;

                }
                else
                {
                    bIsWorkerThreadChecking = true;
                    dnldWorker = new BackgroundWorker();
                    dnldWorker.DoWork += new DoWorkEventHandler(dnldWorker_DoWork);
                    dnldWorker.ProgressChanged += new ProgressChangedEventHandler(dnldWorker_ProgressChanged);
                    dnldWorker.WorkerReportsProgress = true;
                    dnldWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(dnldWorker_RunWorkerCompleted);
                    dnldWorker.WorkerSupportsCancellation = true;
                    // The progress bar switches from indeterminate to a 0 to 100 range to match
                    // the percentages reported by TSPatchDLProgress.
                    loadingbar.IsIndeterminate = false;
                    loadingbar.Maximum = 100.0d;
                    loadingbar.Minimum = 0.0d;
                    loadingbar.Value = 0;
                    dnldWorker.RunWorkerAsync();


                    State = DisplayState.PatchDownloading;

                 }
            }
            else
            {
                IsError = true;
                State = DisplayState.PatchDownloadError;
            }

            // checkPatchFinalStatus sets PatchDownloadError without touching the button, so this
            // shared check gives every error path here the OK label.
            if (State == DisplayState.PatchDownloadError)
            {
                IsError = true;
                mainButton.Content = "OK";
            }

        }


        /// <summary>
        /// Polls the job once a second until the progress reaches 100, a negative value comes back,
        /// an error is detected or cancellation is requested. The last reading becomes e.Result.
        /// </summary>
        private void dnldWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int ret = 0;
            int ndxNotify = 0;
            BackgroundWorker worker = sender as BackgroundWorker;

            while (ret < 100 && !worker.CancellationPending)
            {
                ret = NativeMethods.TSPatchDLProgress(jobGuid);

                // A negative reading ends polling at once; that value is below 100, so the
                // completion handler reports a download error.
                if (ret <= -1)
                {
                    break;
                }
                dnldWorker.ReportProgress(ret);

                // ndxNotify counts zero readings in total, not in a row, so the job status is
                // first checked on the third zero reading and again on every later one.
                if (ret == 0)
                {
                    ndxNotify++;
                    if (ndxNotify > 2)
                    {
                        PatchJobState bitsJobState = (PatchJobState)NativeMethods.TSPatchStatus(jobGuid);

                        // On a job error the details are logged, the job is cancelled and polling
                        // stops with ret still 0, which the completion handler treats as a
                        // failure.
                        if (bitsJobState == PatchJobState.TSPATCH_ERROR)
                        {
                            _downloadError = logPatchError(jobGuid);
                            NativeMethods.TSPatchDownloadCancel(jobGuid);
                            break;
                        }
                    }
                }
                // No sleep after reaching 100, so the loop exits right away.
                if (ret < 100)
                {
                    Thread.Sleep(1000);
                }
            }

            e.Result = ret;

            // e.Cancel is set when cancellation was requested, even if the loop also reached 100.
            // The completion handler then takes the cancelled branch and does not read e.Result.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void dnldWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            loadingbar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// checkPatchFinalStatus runs first in every case, so a cancelled or failed job has its
        /// error logged and the job cancelled. The result is then interpreted, and the state it set
        /// may be overwritten.
        /// </summary>
        private void dnldWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            checkPatchFinalStatus();

            // Cancellation always wins: the window closes as PatchInstallCancelled without
            // installing, whatever the final job status was.
            if (e.Cancelled)
            {
                State = DisplayState.PatchInstallCancelled;
                Close();
            }
            else
            {
                if (e.Error == null)
                {
                    // For example, polling stopped at 0 by a job error or at a negative value:
                    // even if the final status check passed, a result below 100 is marked as a
                    // download error.
                    if ((int)e.Result < 100)
                    {
                        IsError = true;
                        State = DisplayState.PatchDownloadError;
                    }
                }
                else
                {
                    IsError = true;
                    State = DisplayState.PatchDownloadError;
                }
            }
            if (State == DisplayState.PatchDownloadError)
            {
                IsError = true;
                mainButton.Content = "OK";
            }
            else if (State == DisplayState.PatchDownloadSuccess && !inCancelConfirm)
            {
               installPatch();
            }

            // Cleared last, after any install decision, so serviceCall_RunWorkerCompleted never
            // launches a second install while the worker still owns the job.
            bIsWorkerThreadChecking = false;
        }

        /// <summary>
        /// Sets PatchDownloadSuccess only if the job reports TRANSFERRED and TSPatchFinalize
        /// succeeds. Any other outcome logs the error, cancels the job and sets PatchDownloadError.
        /// Labelling the button is left to the caller.
        /// </summary>
        private void checkPatchFinalStatus()
        {
            PatchJobState bitsJobState = (PatchJobState)NativeMethods.TSPatchStatus(jobGuid);

            if (bitsJobState != PatchJobState.TSPATCH_TRANSFERRED)
            {
                _downloadError = logPatchError(jobGuid);
                NativeMethods.TSPatchDownloadCancel(jobGuid);
                State = DisplayState.PatchDownloadError;
                IsError = true;
                return;

            }
            if (NativeMethods.TSPatchFinalize(jobGuid))
            {
                State = DisplayState.PatchDownloadSuccess;
           
            }
            else
            {
                _downloadError = logPatchError(jobGuid);
                NativeMethods.TSPatchDownloadCancel(jobGuid);
                State = DisplayState.PatchDownloadError;
                IsError = true;
            }
        }

        /// <summary>
        /// Copies the installer next to the patch, builds its command line and starts it, then
        /// closes the window with PatchInstallStarted. A failed copy turns into a download error
        /// instead.
        /// </summary>
        private void installPatch()
        {
            bool bIsLoggingOn = true;

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            bool bIsInstallerCopied = copyInstaller(downloadFolder, baseDirectory);

            if (!bIsInstallerCopied)
            {
                IsError = true;
                State = DisplayState.PatchDownloadError;
                mainButton.Content = "OK";
                return;
            }

            // read the logging and set a logging path
            string strLogFilePath = Path.Combine(Utility.GetLogsFolder(), "Patching_" + getLogDateTimePart());

            try
            {

                // Logging stays on unless the Logging value of the Patching section starts with
                // 'n' in any case. If reading or indexing that value throws, the catch also turns
                // logging off.
                string str = (Application.Current as App).Ini["Patching", "Logging"];

                str = str.ToLower();
                                
                if (str[0] == 'n')
                {
                    strLogFilePath = "\"";
                    bIsLoggingOn = false;
                }
            }
            catch
            {
                strLogFilePath = "\"";
                bIsLoggingOn = false;
            }
            
            Process pInstall = new Process();
            string fileName = Path.Combine(downloadFolder, "PatchInstaller.exe");
            // The installer is run from the download folder, where copyInstaller has just placed
            // it.
            pInstall.StartInfo.FileName = fileName;

            // The trailing backslash is removed because a backslash right before the closing quote
            // of "/i" would escape that quote when the command line is parsed.
            string baseDirectoryOrig = baseDirectory.TrimEnd('\\');
            // Double quotes in the description URL are percent-encoded so they cannot end the
            // quoted /w argument early; a null URL becomes an empty string.
            string descriptionUrl = (patch.DescriptionURL ?? "").Replace("\"", "%22");

            if(bIsLoggingOn)
                pInstall.StartInfo.Arguments = string.Format(" /b /c {0} /f \"{1}\" /l \"{2}\" /i \"{3}\" /w \"{4}\"", (Application.Current as App).PRODUCT_CODE, downloadPath, strLogFilePath, baseDirectoryOrig, descriptionUrl);
            else
                 pInstall.StartInfo.Arguments = string.Format(" /b /c {0} /f \"{1}\" /i \"{2}\" /w \"{3}\"", (Application.Current as App).PRODUCT_CODE, downloadPath, baseDirectoryOrig, descriptionUrl);

            (Application.Current as App).ExitCode = 1;

            // The state change must come before Close(), since Started and ServiceCall are the
            // only states in which the Closing handler refuses.
            pInstall.Start();
            State = DisplayState.PatchInstallStarted;
            Close();
        }

        /// <summary>
        /// Copies PatchInstaller.exe and the Windows Installer interop DLL from the install folder
        /// into the patch folder, overwriting older copies. Any exception during either copy
        /// returns false.
        /// </summary>
        private bool copyInstaller(string patchFolder, string installFolder)
        {
            bool bIsInstallerCopied = false;

            try
            {
                string patchInstallerFile = Path.Combine(installFolder, "PatchInstaller.exe");
                string patchInstallerDest = Path.Combine(patchFolder, "PatchInstaller.exe");
                File.Copy(patchInstallerFile, patchInstallerDest, true);

                string installerFile = Path.Combine(installFolder, "Microsoft.Deployment.WindowsInstaller.dll");
                string installerDest = Path.Combine(patchFolder, "Microsoft.Deployment.WindowsInstaller.dll");
                File.Copy(installerFile, installerDest, true);

                bIsInstallerCopied = true;

            }
            catch
            {
            }

            return bIsInstallerCopied;
        }

        /// <summary>
        /// Called from both threads, including the polling worker. It fetches the job's error text
        /// and code, appends the text with the patch URL to Bits.log in the logs folder, and
        /// returns the text, or an empty string when no details are available.
        /// </summary>
        private string logPatchError(string jobGuid)
        {
            int eCode;
            char[] szErrorText = new char[512];
            string strErrorDesc = "";

            bool tsPatchError = NativeMethods.TSPatchGetErrorDetailsEx(jobGuid, szErrorText, szErrorText.Length, out eCode);

            if (tsPatchError)
            {
                ErrorObject eObj = new ErrorObject();
                eObj.ErrorCode = eCode;

                strErrorDesc = Utility.StringFromCharBuffer(szErrorText);
                if (!String.IsNullOrEmpty(strErrorDesc))
                {
                    string strErrorPath = Path.Combine(
                        Utility.GetLogsFolder(), "Bits.log");
                        using (StreamWriter sw = new StreamWriter(strErrorPath, true))
                        {
                            sw.WriteLine("{0}:{1}\nURL: {2}",
                                DateTime.Now, strErrorDesc, patch.URL);
                            sw.Close();
                        }
                }

                // Dependency properties must be set on the UI thread, so the update is posted
                // through the Dispatcher. The IsError check keeps the first error message rather
                // than letting later ones replace it.
                Action showError = delegate()
                {
                    if (!IsError)
                    {
                        DownloadError = eObj.ToString();
                        IsError = true;
                    }
                };
                Dispatcher.BeginInvoke(showError);
            }


            return strErrorDesc;
        }
        /// <summary>
        /// Builds the log name suffix as day_month name_year_HH.mm.ss.log; the day has no padding
        /// and the month name follows the current culture. For example, the 7th at 09:05:03 gives
        /// 7_&lt;month name&gt;_&lt;year&gt;_09.05.03.log.
        /// </summary>
        private string getLogDateTimePart()
        {
            DateTime time = DateTime.Now;
            string str = time.Date.Day.ToString() + "_" + time.Date.ToString("MMMM") + "_" +
                         time.Date.Year.ToString() + "_" + time.ToString("HH.mm.ss") + ".log";

            return str;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}

/*
 * Collects the serial port, baud rate and instructions file, either from the constructor or
 * through a SetupForm dialog, then uploads files to an instrument over IPP. OnLoad drives the
 * flow: it parses the instructions XML on a worker task, then opens the serial IPP connection on
 * another task and uploads each file in turn. Worker code updates the controls through BeginInvoke
 * and polls a lock-guarded cancel flag that the Cancel button sets on the UI thread. Any failure
 * sets Program.ExitCode to 1, and the form closes itself once the work ends.
 */
using Ion.Sdk.Ici;
using Ion.Sdk.Ici.Communication;
using Ion.Sdk.Ici.Communication.Ipp;
using Ion.Sdk.Ipp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace IppFileUpload
{
    public partial class MainForm : Form
    {
        #region Constants and readonly fields.

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("MainForm");

        #endregion

        #region Fields.

        /// <summary>
        /// These three values come from the constructor; null means not supplied, and OnLoad then
        /// offers the setup dialog to fill them in.
        /// </summary>
        private string portName;
        private int? baudrate;
        private string instructionsFile;
        /// <summary>
        /// The Cancel click writes this flag on the UI thread and the worker task reads it, so it
        /// is only accessed through WasCancelRequested under locker.
        /// </summary>
        private bool wasCancelRequested;
        private object locker = new object();

        #endregion

        #region Properties.

        private bool WasCancelRequested
        {
            get { lock (this.locker) { return this.wasCancelRequested; } }
            set { lock (this.locker) { this.wasCancelRequested = value; } }
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Builds the designer controls only; the public constructor chains here first so that
        /// Width and Height are known before the form is positioned.
        /// </summary>
        private MainForm() 
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Centres the form on the given point when both coordinates are present; for example,
        /// x=800, y=600 and a 350x200 form give left 625 and top 500.
        /// </summary>
        public MainForm(string portName, int? baudrate, string instructionsFile, 
            int? centralScreenPositionX = null, int? centralScreenPositionY = null)
            : this()
        {            
            this.portName = portName;
            this.baudrate = baudrate;
            this.instructionsFile = instructionsFile;

            if (centralScreenPositionX == null || centralScreenPositionY == null)
                this.StartPosition = FormStartPosition.CenterScreen;
            else
            {
                int left = centralScreenPositionX.Value - this.Width / 2;
                int top = centralScreenPositionY.Value - this.Height / 2;

                // If either edge would be at or left of or above zero, StartPosition is left
                // unchanged, so the form falls back to the default Windows placement.
                if (left > 0 && top > 0)
                {
                    this.Location = new System.Drawing.Point(left, top);
                    this.StartPosition = FormStartPosition.Manual;
                    this.FormBorderStyle = FormBorderStyle.FixedDialog;
                }
            }
        }

        #endregion

        #region UiMethods.

        /// <summary>
        /// Swaps the centred status label for the progress controls. It is called from the upload
        /// worker, so it is posted to the UI thread when needed.
        /// </summary>
        private void ShowTransferControls()
        {
            Action action = () =>
            {
                this.labelStatus.Visible = false;
                this.labelCurrentFile.Visible = true;
                this.labelCurrentProgress.Visible = true;
                this.progressBarCurrent.Visible = true;

                this.progressBarTotal.Visible = true;

                this.buttonCancel.Visible = true;
            };

            if (this.InvokeRequired)            
                this.BeginInvoke(action);           
            else            
                action();            
        }

        /// <summary>
        /// Touches the controls directly without Invoke, so it must run on the UI thread, as it
        /// does in OnLoad. The text is set first so that AutoSize updates the width before
        /// centring; a 63-wide label in a 334-wide client area gets Left = 135.
        /// </summary>
        private void WriteStatusText(string text)
        {
            this.labelStatus.Text = text;
            this.labelStatus.Left = (this.ClientRectangle.Width - this.labelStatus.Width) / 2;
            this.labelStatus.Top = (this.ClientRectangle.Height - this.labelStatus.Height) / 2;
        }

        private void WriteFileCount(int index, int totalCount)
        {
            Action action = () =>
            {
                this.labelCurrentFile.Text = string.Format("Uploading file {0} out of {1}.", index, totalCount);
            };

            if (this.InvokeRequired)            
                this.BeginInvoke(action);            
            else            
                action();            
        }

        /// <summary>
        /// BeginInvoke queues the update without waiting. The percentage must lie within the bar's
        /// range, 0 to 100 by default, or the assignment throws on the UI thread.
        /// </summary>
        private void ReportProgress(int percentage, ProgressBar progressBar)
        {
            Action action = () =>
            {
                progressBar.Value = percentage;
            };

            if (this.InvokeRequired)            
                this.BeginInvoke(action);            
            else            
                action();            
        }

        private void ReportCurrentProgress(int percentage)
        {            
            this.ReportProgress(percentage, this.progressBarCurrent);
        }

        private void ReportTotalProgress(int percentage)
        {
            this.ReportProgress(percentage, this.progressBarTotal);
        }

        private void WriteCurrentFileName(string fileName)
        {
            Action action = () =>
            {
                this.labelCurrentProgress.Text = string.Format("File: {0}", fileName);
            };

            if (this.InvokeRequired)            
                this.BeginInvoke(action);            
            else            
                action();            
        }

        #endregion

        #region Methods.
        /// <summary>
        /// Passed as the cancel callback to the IPP directory delete and to each file upload, which
        /// poll it during their work.
        /// </summary>
        private bool ShouldCancel()
        {
            return this.WasCancelRequested;
        }

        /// <summary>
        /// Expects a root Upload element whose File children each carry a type attribute and a Name
        /// element holding a path pattern. For example, "data\*.xml" lists *.xml in "data". A bare
        /// pattern is searched in the current directory. An unknown type name makes Enum.Parse
        /// throw, and the exception reaches OnLoad through the await.
        /// </summary>
        private Task<IEnumerable<ProfileAutotestUploadFile>> PrepareFilesAsync(string instructionsFile)
        {
            return Task.Factory.StartNew<IEnumerable<ProfileAutotestUploadFile>>(() =>
            {
                var uploadFiles = new List<ProfileAutotestUploadFile>();
                logger.Info("Parsing instructions file,...");
                
                using (var stream = File.OpenRead(instructionsFile))
                {
                    XDocument document = XDocument.Load(stream);
                    XElement uploadElement = document.Element("Upload");
                    IEnumerable<XElement> fileElements = uploadElement.Elements("File");

                    foreach (XElement fileElement in fileElements)
                    {
                        XAttribute typeAttribute = fileElement.Attribute("type");
                        string fileTypeAsString = typeAttribute.Value;

                        XElement nameElement = fileElement.Element("Name");
                        string filePattern = nameElement.Value;
                        string fileName = Path.GetFileName(filePattern);
                        string directoryPath = Path.GetDirectoryName(filePattern);

                        if (string.IsNullOrEmpty(directoryPath))                        
                            directoryPath = Directory.GetCurrentDirectory();

                        string[] files = Directory.GetFiles(directoryPath, fileName);

                        var uploadFileType = (UploadFileType)Enum.Parse(typeof(UploadFileType), fileTypeAsString);
                        foreach (string file in files)
                        {
                            // Only ProfileAutotest entries are added to the result. Files of other
                            // types are found and logged but are not uploaded.
                            if (uploadFileType == UploadFileType.ProfileAutotest)
                            {
                                // The whole File element is passed on with each matched path, so
                                // every file matched by one pattern is built from the same XML
                                // settings.
                                ProfileAutotestUploadFile uploadFile = ProfileAutotestUploadFile.CreateFromXElement(fileElement, file);
                                uploadFiles.Add(uploadFile);
                            }

                            logger.Info("Found file: " + file + " (type: " + Enum.GetName(typeof(UploadFileType), uploadFileType) + ")");
                        }
                    }
                }

                return uploadFiles;
            });
        }

        private void SendNotificationToInstrument(IppConnection ippConnection, bool isSuccessfull)
        {
            // N52 is sent only after every file has uploaded. N53 is sent before returning false
            // on a cancel or a failed file. Neither polls ShouldCancel: after a Cancel it is already
            // set and would drop N53.
            var command = (isSuccessfull) ?
                new IppCommand("SET", "N52", IppCommandResultType.Success, IppCommandErrorType.Standard) :
                new IppCommand("SET", "N53", IppCommandResultType.Success, IppCommandErrorType.Standard);

            // The result is only logged; a failed or cancelled notification does not change what
            // UploadFilesAsync returns.
            IppCommandResult<IEnumerable<TaggedValue>> commandResult = IppTools.SendCommand(ippConnection, command, () => false);

            logger.Info($"Sent notification({isSuccessfull}) to instrument, with result: 'was canceled': {commandResult.WasCanceled}, 'was error': {commandResult.WasError}.");
        }

        /// <summary>
        /// Runs on a worker task. It returns false as soon as a cancel or a failed upload occurs,
        /// after sending the failure notification, and returns true only when the loop finishes.
        /// </summary>
        private Task<bool> UploadFilesAsync(string portName, int baudrate, IEnumerable<ProfileAutotestUploadFile> uploadFiles)
        {
            return Task.Factory.StartNew(() =>
            {
                var settings = new IppConnectionSettings(10000, 10000, 3);

                return IppTools.EstablishAndUseIppCommunication<bool>(new SerialIppLink(portName, baudrate), settings, ippConnection =>
                {
                    this.ShowTransferControls();

                    int numberOfFilesUploaded = 0;
                    int totalNumberOfFiles = uploadFiles.Count();

                    foreach (ProfileAutotestUploadFile uploadFile in uploadFiles)
                    {
                        logger.Info("Deleting temporary directory,...");

                        // The import directory is cleared before every file. Only a cancel here
                        // ends the upload; the result is not checked otherwise.
                        var deleteDirectoryResult = IppTools.DeleteDirectoryAll(ippConnection, IppUtility.Paths.IMPORT_PROJECT_PATH, this.ShouldCancel);
                        if (deleteDirectoryResult.WasCanceled)
                        {
                            this.SendNotificationToInstrument(ippConnection, false);

                            return false;
                        }

                        // Counted before the upload so that the label shows a 1-based index, such
                        // as "Uploading file 1 out of 3."
                        numberOfFilesUploaded++;

                        this.WriteCurrentFileName(Path.GetFileName(uploadFile.FileName));
                        this.WriteFileCount(numberOfFilesUploaded, totalNumberOfFiles);

                        if (!uploadFile.UploadFile(ippConnection, this.ShouldCancel, this.ReportCurrentProgress))
                        {
                            this.SendNotificationToInstrument(ippConnection, false);

                            return false;
                        }

                        // Rounds to the nearest percent: 2 of 3 gives 66.67 + 0.5, which truncates
                        // to 67, and 3 of 3 gives 100.
                        this.ReportTotalProgress((int)((100.0 * numberOfFilesUploaded / totalNumberOfFiles) + 0.5));
                    }

                    this.SendNotificationToInstrument(ippConnection, true);

                    return true;
                }, true);
            });            
        }

        #endregion

        #region EventHandlers.

        /// <summary>
        /// Because this is async void, the outer try must catch everything. The awaits resume on
        /// the UI thread, which is why WriteStatusText can be called directly here.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                if (portName == null || baudrate == null || instructionsFile == null)
                {
                    logger.Info("Missing communication setup.");

                    // The dialog is prefilled with whichever values were supplied. If it is
                    // dismissed without OK, the fields keep their old values and the flow
                    // continues anyway.
                    using (var setupForm = new SetupForm())
                    {
                        if (!string.IsNullOrEmpty(this.portName))
                            setupForm.SerialPort = this.portName;
                        if (this.baudrate != null)
                            setupForm.BaudRate = this.baudrate.Value;
                        if (!string.IsNullOrEmpty(this.instructionsFile))
                            setupForm.InstructionsFile = this.instructionsFile;

                        if (setupForm.ShowDialog() == DialogResult.OK)
                        {
                            logger.Info("Setup dialog was closed with confirmation");

                            this.portName = setupForm.SerialPort;
                            this.baudrate = setupForm.BaudRate;
                            this.instructionsFile = setupForm.InstructionsFile;
                        }
                        else
                        {
                            logger.Info("Setup dialog was closed without confirmation.");
                        }
                    }
                }

                this.WriteStatusText("Preparing files,...");
                logger.Info("Preparing files,...");
                IEnumerable<ProfileAutotestUploadFile> uploadFiles = await this.PrepareFilesAsync(this.instructionsFile);
                
                this.WriteStatusText("Connecting to instrument,...");
                logger.Info("Connecting to instrument,...");
                // The upload is tried again only once. The first failure to open the connection
                // asks the user to reattach the cable and retries; a second such failure is
                // rethrown to the outer catch.
                int tryCount = 0;
                while (true)
                {
                    try
                    {
                        // If baudrate is still null at this point, .Value throws
                        // InvalidOperationException, which the outer catch logs as an error.
                        bool isSuccess = await this.UploadFilesAsync(this.portName, this.baudrate.Value, uploadFiles);
                        if (!isSuccess)
                            Program.ExitCode = 1;
                        break;
                    }
                    catch (InstrumentChannelCommunicationException ex) when (ex.InnerException != null && ex.InnerException is UnableToOpenIppConnectionException)
                    {
                        if (tryCount > 0)
                            throw ex;
                        else if (MessageBox.Show("Please detach the USB cable from the instrument and then reattach it back before clicking the OK button."
                            , "Instructions", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            tryCount += 1;
                            continue;
                        }
                        else
                            throw ex;
                    }
                }

                logger.Info("Done.");
            }
            catch (Exception ex)
            {
                logger.Info("ERROR: " + ex.Message);
                if (ex.InnerException != null)
                    logger.Info("ERROR: " + ex.InnerException.Message);
                // Any exception, including one from parsing, connecting or a retry rethrow, ends
                // the run with exit code 1 before the form closes.
                Program.ExitCode = 1;
            }
            
            this.Close();            
        }

        /// <summary>
        /// Only raises the flag; the running IPP operations stop when they next call ShouldCancel.
        /// </summary>
        private void On_ButtonCancel_Click(object sender, EventArgs e)
        {
            this.WasCancelRequested = true;
            logger.Info("Cancel requested.");
        }

        #endregion
    }
}

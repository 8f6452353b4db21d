/*
 * Loads a serialized flashing project, shows one tab per step with its memory layout, and runs the
 * steps in order on a background thread against the selected serial port. Opening a file goes
 * through the ProjectFileName setter, which deserializes into `project` and rebuilds the tabs. Run
 * then starts `ExecuteProject` or resumes it. The worker and the UI thread share `project`,
 * `step`, `operation` and the lock-guarded stop flag, and the worker reaches controls only through
 * Invoke. Steps that are not auto-continued block the worker on `wh` until Continue or Cancel
 * signals it, while SetUIControls switches buttons and inputs to match each phase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FlashMe.Flash_programming;
using NLog;
using Utility;
using Project = FlashMe.Flash_programming.Project;

namespace FlashMe.User_Interface
{
    public class ExpertForm : StartableForm
    {
        /// <summary>
        /// Named logger; every log call in this form is at Info level.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ExpertForm");

        /// <summary>
        /// Lets the worker pass a failure message to the callback that reports it on the UI thread.
        /// </summary>
        private delegate void StringMethodInvoker(string message);

        private bool refreshProject;

        private bool autoStart;

        private bool autoClose;

        /// <summary>
        /// Last file opened. RunProject reloads it when RefreshProject is set, and a failed load
        /// clears it.
        /// </summary>
        private string currentProjectFileName;

        /// <summary>
        /// Guards `shouldStop`, which the UI thread writes and the worker reads. It is created in
        /// Initialize, so ShouldStop can be used only after the constructor has run.
        /// </summary>
        private object syncLocker;

        /// <summary>
        /// An AutoResetEvent created in Initialize. The worker waits on it before a step that needs
        /// confirmation, and each Set releases one wait and then resets itself.
        /// </summary>
        private EventWaitHandle wh;

        /// <summary>
        /// A Thread can be started only once, so RunProject replaces this instance whenever it is
        /// not alive. The initial instance from Initialize is not alive either, so the first run
        /// replaces it too. It exists so RunProject and OnClosed can read IsAlive before any run.
        /// </summary>
        private Thread workerThread;

        private Project project;

        /// <summary>
        /// Current step, written by the worker and read by CancelProject on the UI thread; it stays
        /// set after a run ends.
        /// </summary>
        private Step step;

        /// <summary>
        /// Innermost operation reported by OperationBeginning, so that a cancel can stop it as well
        /// as the step's own operation.
        /// </summary>
        private Operation operation;

        /// <summary>
        /// Read and written only through ShouldStop.
        /// </summary>
        private bool shouldStop;

        /// <summary>
        /// Set when the window closes, so a worker still running reports nothing to it.
        /// </summary>
        private volatile bool closed;

        private IContainer components = null;

        private MenuStrip menuStrip;

        private ToolStripMenuItem fileToolStripMenuItem;

        private ToolStripMenuItem helpToolStripMenuItem1;

        private ToolStripMenuItem openProjectToolStripMenuItem;

        private ToolStripMenuItem exitToolStripMenuItem;

        private ToolStripMenuItem aboutToolStripMenuItem;

        private GroupBox projectGroupBox;

        private GroupBox comPortGroupBox;

        private GroupBox progressGroupBox;

        private Button cancelButton;

        private Button runButton;

        private Label comPortLabel;

        private ComboBox comPortComboBox;

        private Label operationLabel;

        private Label stepLabel;

        private ProgressBar operationProgressBar;

        private Label operationTextLabel;

        private Label stepTextLabel;

        private TabControl stepsTabControl;

        /// <summary>
        /// The whole load runs synchronously on the UI thread. The wait window is shown and
        /// repainted first because GetProject and LoadProject block the message loop while they
        /// work. On failure the stored name is cleared, so a later run with RefreshProject set does
        /// not reload a bad file. The window is closed in every case.
        /// </summary>
        public override string ProjectFileName
        {
            set
            {
                WaitNotificationWindow waitNotificationWindow = new WaitNotificationWindow(this);
                try
                {
                    currentProjectFileName = value;
                    waitNotificationWindow.Show();
                    waitNotificationWindow.Refresh();
                    GetProject(value);
                    LoadProject();
                }
                catch
                {
                    currentProjectFileName = null;
                    MessageBox.Show("Error opening project file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    logger.Info("Error opening project file.");
                }
                finally
                {
                    waitNotificationWindow.Close();
                }
            }
        }

        /// <summary>
        /// A name that is not among the port names listed at startup is ignored, and the current
        /// selection stays.
        /// </summary>
        public override string ComPortName
        {
            set
            {
                if (comPortComboBox.Items.Contains(value))
                {
                    comPortComboBox.SelectedItem = value;
                }
            }
        }

        public override bool RefreshProject
        {
            get
            {
                return refreshProject;
            }
            set
            {
                refreshProject = value;
            }
        }

        /// <summary>
        /// Setting this to true starts a run immediately, so the project and port must already be
        /// set. Setting it to false only stores the flag.
        /// </summary>
        public override bool AutoStart
        {
            get
            {
                return autoStart;
            }
            set
            {
                autoStart = value;
                if (autoStart)
                {
                    RunProject();
                }
            }
        }

        /// <summary>
        /// Read when the last step succeeds: true closes the window instead of showing the success
        /// message.
        /// </summary>
        public override bool AutoClose
        {
            get
            {
                return autoClose;
            }
            set
            {
                autoClose = value;
            }
        }

        /// <summary>
        /// Both accessors take `syncLocker`, because Cancel and OnClosed set the flag on the UI
        /// thread while the worker reads it after a pause and after each step.
        /// </summary>
        private bool ShouldStop
        {
            get
            {
                bool result = false;
                lock (syncLocker)
                {
                    result = shouldStop;
                }
                return result;
            }
            set
            {
                lock (syncLocker)
                {
                    shouldStop = value;
                }
            }
        }

        /// <summary>
        /// Initialize hides both buttons. LoadProject shows only Run and clears the progress
        /// display. RunProject shows only Cancel and locks the inputs. AutoContinueFalse shows Run
        /// as "Continue" beside Cancel and re-enables the port list, so the port can be changed
        /// before the paused step. Only the first two states reset the labels and the bar, so a
        /// pause keeps the last progress visible.
        /// </summary>
        private void SetUIControls(WorkingStates workingState)
        {
            switch (workingState)
            {
                case WorkingStates.Initialize:
                    runButton.Text = "Run";
                    runButton.Enabled = false;
                    runButton.Visible = false;
                    runButton.BackColor = SystemColors.Control;
                    cancelButton.Enabled = false;
                    cancelButton.Visible = false;
                    cancelButton.BackColor = SystemColors.Control;
                    comPortComboBox.Enabled = false;
                    stepsTabControl.Enabled = false;
                    openProjectToolStripMenuItem.Enabled = true;
                    stepTextLabel.Text = "";
                    operationTextLabel.Text = "";
                    operationProgressBar.Value = 0;
                    break;
                case WorkingStates.LoadProject:
                    runButton.Text = "Run";
                    runButton.Enabled = true;
                    runButton.Visible = true;
                    runButton.BackColor = Color.LightGreen;
                    cancelButton.Enabled = false;
                    cancelButton.Visible = false;
                    cancelButton.BackColor = SystemColors.Control;
                    comPortComboBox.Enabled = true;
                    stepsTabControl.Enabled = true;
                    openProjectToolStripMenuItem.Enabled = true;
                    stepTextLabel.Text = "";
                    operationTextLabel.Text = "";
                    operationProgressBar.Value = 0;
                    break;
                case WorkingStates.RunProject:
                    runButton.Text = "Run";
                    runButton.Enabled = false;
                    runButton.Visible = false;
                    runButton.BackColor = SystemColors.Control;
                    cancelButton.Enabled = true;
                    cancelButton.Visible = true;
                    cancelButton.BackColor = SystemColors.Control;
                    cancelButton.BackColor = Color.LightSalmon;
                    comPortComboBox.Enabled = false;
                    stepsTabControl.Enabled = false;
                    openProjectToolStripMenuItem.Enabled = false;
                    break;
                case WorkingStates.AutoContinueFalse:
                    runButton.Text = "Continue";
                    runButton.Enabled = true;
                    runButton.Visible = true;
                    runButton.BackColor = Color.LightGreen;
                    cancelButton.Enabled = true;
                    cancelButton.Visible = true;
                    cancelButton.BackColor = Color.LightSalmon;
                    comPortComboBox.Enabled = true;
                    stepsTabControl.Enabled = false;
                    openProjectToolStripMenuItem.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Deserialization errors are logged here and passed on to the `ProjectFileName` setter,
        /// which shows them. `project` and the shown file name then keep their previous values.
        /// </summary>
        private void GetProject(string fileName)
        {
            logger.Info("Trying to deserialize project file!");
            try
            {
                Project.XmlProject xmlProject = (Project.XmlProject)SerializationMethods.XmlDeserialize(fileName, typeof(Project.XmlProject));
                project = Project.FromXml(xmlProject);
            }
            catch
            {
                logger.Info("Project file deserialization failed.");
                throw;
            }
            projectGroupBox.Text = fileName;
        }

        private void OpenProject()
        {
            // Opens in the application folder and lists project files first, with all files as the
            // second filter.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "FlashMe Project Files (*.FMP)|*.FMP|All files (*.*)|*.*";
            openFileDialog.InitialDirectory = Application.StartupPath;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                currentProjectFileName = openFileDialog.FileName;
                // Assigning the property runs the full load and error handling.
                ProjectFileName = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Builds one tab per step, labelled from 1 ("Step 1", "Step 2", ...). Each tab's memory
        /// map comes only from the step's first target setting, and every block starts as Used at
        /// 100 percent until a run recolours it. Layout is suspended around the rebuild so the tabs
        /// are laid out once. Without a loaded project, nothing changes.
        /// </summary>
        private void LoadProject()
        {
            if (project == null)
            {
                return;
            }
            stepsTabControl.SuspendLayout();
            stepsTabControl.TabPages.Clear();
            for (int i = 0; i < project.Steps.Length; i++)
            {
                StepTabPage stepTabPage = new StepTabPage();
                stepTabPage.Text = "Step " + (i + 1).ToString();
                stepTabPage.StepDescriptionLabel.Text = project.Steps[i].Operation.Description;
                stepTabPage.InstructionsTextBox.Text = project.Steps[i].Operation.Instructions;
                stepTabPage.MemoryBlockLayoutControl.StartAddress = project.Steps[i].Operation.TargetsSettings[0].MemoryMapSettings.StartAddress;
                stepTabPage.MemoryBlockLayoutControl.EndAddress = project.Steps[i].Operation.TargetsSettings[0].MemoryMapSettings.EndAddress;
                stepTabPage.MemoryBlockLayoutControl.BlockSize = project.Steps[i].Operation.TargetsSettings[0].MemoryMapSettings.BlockSize;
                stepTabPage.MemoryBlockLayoutControl.RowBlockCount = project.Steps[i].Operation.TargetsSettings[0].MemoryMapSettings.RowSize;
                stepTabPage.MemoryBlockLayoutControl.Addresses = project.Steps[i].Operation.TargetsSettings[0].MemoryMapSettings.MemoryMap.Addresses;
                stepTabPage.MemoryBlockLayoutControl.ChangeState(MemoryBlockStates.Used, 100.0);
                stepsTabControl.TabPages.Add(stepTabPage);
            }
            stepsTabControl.SelectedIndex = 0;
            stepsTabControl.ResumeLayout(false);
            SetUIControls(WorkingStates.LoadProject);
        }

        /// <summary>
        /// Either resumes a worker paused before a step or starts a new run.
        /// </summary>
        private void RunProject()
        {
            // The worker reads the selected port for each step.
            if (comPortComboBox.SelectedItem == null)
            {
                MessageBox.Show("No serial port selected!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            ShouldStop = false;
            // A finished thread cannot be restarted, so a new one is built over the same method.
            if (!workerThread.IsAlive)
            {
                logger.Info("Creating new worker thread.");
                workerThread = new Thread(ExecuteProject);
            }
            // A worker in WaitSleepJoin is treated as paused on `wh`, and one Set lets it continue
            // into the pending step.
            if ((workerThread.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin)
            {
                logger.Info("Sending signal to worker thread to continue.");
                wh.Set();
            }
            else
            {
                // Clears a signal left from an earlier Set, so the new run still pauses at its
                // first confirmation step.
                wh.Reset();
                // With RefreshProject set, the file is read again before each new run, which gives
                // new Step objects and clean tabs. This happens before Start, so the worker reads
                // the reloaded `project`.
                if (RefreshProject && currentProjectFileName != null)
                {
                    ProjectFileName = currentProjectFileName;
                }
                logger.Info("Sending signal to worker thread to continue.");
                // A background thread does not keep the process alive after the window closes.
                workerThread.IsBackground = true;
                workerThread.Priority = ThreadPriority.Normal;
                workerThread.Start();
            }
            SetUIControls(WorkingStates.RunProject);
        }

        /// <summary>
        /// Runs on the worker thread. The three callbacks below marshal results to the UI thread
        /// and do nothing once `closed` is set. Each `return` in the loop follows one of them, and
        /// finishing every step calls the success one. Each step's operation runs synchronously
        /// through Execute; false or an exception ends the run.
        /// </summary>
        private void ExecuteProject()
        {
            MethodInvoker executionSuccessful = delegate
            {
                if (!closed) Invoke((MethodInvoker)delegate
                {
                    if (!AutoClose)
                    {
                        MessageBox.Show("All steps were successfully finished.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        SetUIControls(WorkingStates.LoadProject);
                    }
                    else
                    {
                        Close();
                    }
                });
            };
            StringMethodInvoker executionFailed = delegate (string message)
            {
                if (!closed) Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    SetUIControls(WorkingStates.LoadProject);
                });
            };
            MethodInvoker operationCanceled = delegate
            {
                if (!closed) Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show("Operation canceled!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    SetUIControls(WorkingStates.LoadProject);
                });
            };
            logger.Info("Getting ready to start programming.");
            logger.Info("Number of steps: {0}", project.Steps.Length);
            for (int i = 0; i < project.Steps.Length; i++)
            {
                // Kept in the field so CancelProject can stop this step from the UI thread.
                step = project.Steps[i];
                logger.Info("Current step: {0}", i + 1);
                // The port name and form bounds are read on the UI thread. `RunProject` starts a
                // run only with a port selected.
                Invoke((MethodInvoker)delegate
                {
                    step.Operation.ParentFormRectangle = Bounds;
                    step.Operation.ProtocolSettings.ComPortName = comPortComboBox.SelectedItem.ToString();
                });
                // Invoke waits for the UI thread, so `i` is still this iteration's value; with 5
                // steps, the third shows "3/5".
                Invoke((MethodInvoker)delegate
                {
                    stepsTabControl.SelectedIndex = i;
                    stepTextLabel.Text = (i + 1) + "/" + project.Steps.Length;
                });
                // Pause: the buttons switch to Continue and Cancel, and the worker blocks until
                // RunProject or CancelProject sets `wh`. ShouldStop then tells which of the two it
                // was.
                if (!step.Information.ShouldAutoContinue)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        SetUIControls(WorkingStates.AutoContinueFalse);
                    });
                    wh.WaitOne();
                    if (ShouldStop)
                    {
                        operationCanceled();
                        return;
                    }
                }
                // This handler is attached on every run and removed when the step ends, since the
                // same `Step` object runs again unless the project is reloaded.
                EventHandler<OperationBeginningEventArgs> operationBeginning = delegate (object sender, OperationBeginningEventArgs e)
                {
                    // Stored so CancelProject can stop this operation directly.
                    operation = e.Operation;
                    // The bar value is rounded up, so 42.1 percent shows as 43. Erase operations
                    // recolour the selected tab's blocks as Erased and program operations as
                    // Programmed. Any other operation type moves only the bar.
                    operation.PercentCompletedChange += delegate (object operationSender, PercentCompletedEventArgs operationE)
                    {
                        Invoke((MethodInvoker)delegate
                        {
                            operationProgressBar.Value = (int)Math.Ceiling(operationE.PercentCompleted);
                            if (operation is Lpc2xxxIspEraseFlashOperation || operation is Lpc43xxIspEraseFlashOperation || operation is Lpc2xxxMblEraseFlashOperation || operation is Lpc2xxxMblEraseExternalFlashOperation || operation is Lpc2xxxMblEraseSpifiFlashOperation)
                            {
                                ((StepTabPage)stepsTabControl.SelectedTab).MemoryBlockLayoutControl.ChangeState(MemoryBlockStates.Erased, operationE.PercentCompleted);
                            }
                            else if (operation is Lpc2xxxIspProgramFlashOperation || operation is Lpc2xxxIspProgramRamOperation || operation is Lpc43xxIspProgramFlashOperation || operation is Lpc43xxIspProgramRamOperation || operation is Lpc2xxxMblProgramFlashOperation || operation is Lpc2xxxMblProgramRamOperation || operation is Lpc2xxxMblProgramExternalFlashOperation || operation is Lpc2xxxMblProgramSpifiFlashOperation)
                            {
                                ((StepTabPage)stepsTabControl.SelectedTab).MemoryBlockLayoutControl.ChangeState(MemoryBlockStates.Programmed, operationE.PercentCompleted);
                            }
                        });
                    };
                    Invoke((MethodInvoker)delegate
                    {
                        operationTextLabel.Text = operation.Name;
                    });
                };
                step.Operation.OperationBeginning += operationBeginning;
                try
                {
                    // False means the step did not finish. IsStopped separates a stop request from
                    // an error.
                    if (!step.Operation.Execute())
                    {
                        if (step.Operation.IsStopped)
                        {
                            operationCanceled();
                        }
                        else
                        {
                            executionFailed("Some sort of error occured!");
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the operation ends the run, and its message is shown.
                    executionFailed(ex.Message);
                    return;
                }
                finally
                {
                    // Removed on every exit path, including the returns above.
                    step.Operation.OperationBeginning -= operationBeginning;
                }
                // Catches a cancel that arrived while the step was finishing successfully.
                if (ShouldStop)
                {
                    operationCanceled();
                    return;
                }
            }
            executionSuccessful();
        }

        /// <summary>
        /// Runs on the UI thread. It raises the stop flag first, so a woken worker sees it, then
        /// stops the step's operation and the innermost reported one. `wh` is set only when the
        /// current step needs confirmation, which releases a worker paused before it.
        /// </summary>
        private void CancelProject()
        {
            ShouldStop = true;
            if (step != null)
            {
                step.Operation.Stop();
                if (!step.Information.ShouldAutoContinue)
                {
                    wh.Set();
                }
            }
            if (operation != null)
            {
                operation.Stop();
            }
        }

        private void OnStartButtonClick(object sender, EventArgs e)
        {
            RunProject();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            CancelProject();
        }

        private void OnOpenToolStripMenuItemClick(object sender, EventArgs e)
        {
            OpenProject();
        }

        private void OnExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnAboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            using (AboutBox aboutBox = new AboutBox())
            {
                aboutBox.ShowDialog();
            }
        }

        /// <summary>
        /// `closed` is set before cancelling, so the worker's result callbacks no longer call into
        /// the closed window. When no worker is alive, nothing more happens.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (workerThread.IsAlive)
            {
                closed = true;
                CancelProject();
            }
        }

        private void InitializeControls()
        {
            SuspendLayout();
            logger.Info("Getting assembly version.");
            Text = Text + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
            logger.Info("Getting available ports.");
            string[] portNames;
            try
            {
                portNames = SerialPort.GetPortNames();
            }
            catch
            {
                portNames = new string[0];
                logger.Info("Can't get available ports.");
            }
            logger.Info("Trying to sort ports.");
            Array.Sort(portNames, new PortNameComparer());
            logger.Info("Adding ports to combobox.");
            comPortComboBox.Items.AddRange(portNames);
            if (comPortComboBox.Items.Count > 0)
            {
                comPortComboBox.SelectedIndex = 0;
            }
            SetUIControls(WorkingStates.Initialize);
            ResumeLayout(false);
        }

        /// <summary>
        /// Must run after InitializeComponent because it configures controls. It also creates the
        /// lock, the event and the initial thread that every later run relies on.
        /// </summary>
        private void Initialize()
        {
            StartPosition = FormStartPosition.CenterScreen;
            logger.Info("Initializing controls.");
            InitializeControls();
            currentProjectFileName = null;
            refreshProject = false;
            autoStart = false;
            autoClose = false;
            logger.Info("Creating worker thread.");
            syncLocker = new object();
            wh = new AutoResetEvent(false);
            workerThread = new Thread(ExecuteProject);
        }

        /// <summary>
        /// Designer controls are created first, and runtime setup follows.
        /// </summary>
        public ExpertForm()
        {
            logger.Info("Starting expert form default constructor.");
            InitializeComponent();
            logger.Info("Starting expert form private constructor.");
            Initialize();
            logger.Info("Expert form constructed.");
        }

        /// <summary>
        /// Disposes the designer container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Run is the AcceptButton and Cancel is the CancelButton, so Enter and
        /// Escape act as their clicks. The tab control is anchored on all sides and takes up any
        /// resizing, while the progress and port boxes stay at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExpertForm));
            menuStrip = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            openProjectToolStripMenuItem = new ToolStripMenuItem();
            exitToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem1 = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            projectGroupBox = new GroupBox();
            cancelButton = new Button();
            runButton = new Button();
            comPortGroupBox = new GroupBox();
            comPortLabel = new Label();
            comPortComboBox = new ComboBox();
            progressGroupBox = new GroupBox();
            operationTextLabel = new Label();
            stepTextLabel = new Label();
            operationLabel = new Label();
            stepLabel = new Label();
            operationProgressBar = new ProgressBar();
            stepsTabControl = new TabControl();
            menuStrip.SuspendLayout();
            projectGroupBox.SuspendLayout();
            comPortGroupBox.SuspendLayout();
            progressGroupBox.SuspendLayout();
            SuspendLayout();
            menuStrip.BackColor = SystemColors.Control;
            menuStrip.Items.AddRange(new ToolStripItem[2] { fileToolStripMenuItem, helpToolStripMenuItem1 });
            menuStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            menuStrip.Location = new Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.Size = new Size(792, 24);
            menuStrip.TabIndex = 0;
            menuStrip.Text = "menuStrip1";
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[2] { openProjectToolStripMenuItem, exitToolStripMenuItem });
            fileToolStripMenuItem.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(35, 20);
            fileToolStripMenuItem.Text = "File";
            openProjectToolStripMenuItem.Name = "openProjectToolStripMenuItem";
            openProjectToolStripMenuItem.Size = new Size(137, 22);
            openProjectToolStripMenuItem.Text = "Open Project";
            openProjectToolStripMenuItem.Click += OnOpenToolStripMenuItemClick;
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new Size(137, 22);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += OnExitToolStripMenuItemClick;
            helpToolStripMenuItem1.DropDownItems.AddRange(new ToolStripItem[1] { aboutToolStripMenuItem });
            helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            helpToolStripMenuItem1.Size = new Size(44, 20);
            helpToolStripMenuItem1.Text = "Help";
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(107, 22);
            aboutToolStripMenuItem.Text = "About";
            aboutToolStripMenuItem.Click += OnAboutToolStripMenuItemClick;
            projectGroupBox.BackColor = SystemColors.Control;
            projectGroupBox.Controls.Add(cancelButton);
            projectGroupBox.Controls.Add(runButton);
            projectGroupBox.Controls.Add(comPortGroupBox);
            projectGroupBox.Controls.Add(progressGroupBox);
            projectGroupBox.Controls.Add(stepsTabControl);
            projectGroupBox.Dock = DockStyle.Fill;
            projectGroupBox.Location = new Point(0, 24);
            projectGroupBox.Name = "projectGroupBox";
            projectGroupBox.Size = new Size(792, 742);
            projectGroupBox.TabIndex = 1;
            projectGroupBox.TabStop = false;
            projectGroupBox.Text = "Project";
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.BackColor = SystemColors.Control;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 238);
            cancelButton.Location = new Point(586, 693);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(200, 40);
            cancelButton.TabIndex = 4;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = false;
            cancelButton.Click += OnCancelButtonClick;
            runButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            runButton.BackColor = SystemColors.Control;
            runButton.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 238);
            runButton.Location = new Point(380, 693);
            runButton.Name = "runButton";
            runButton.Size = new Size(200, 40);
            runButton.TabIndex = 3;
            runButton.Text = "Run";
            runButton.UseVisualStyleBackColor = false;
            runButton.Click += OnStartButtonClick;
            comPortGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            comPortGroupBox.BackColor = SystemColors.Control;
            comPortGroupBox.Controls.Add(comPortLabel);
            comPortGroupBox.Controls.Add(comPortComboBox);
            comPortGroupBox.Location = new Point(7, 630);
            comPortGroupBox.Name = "comPortGroupBox";
            comPortGroupBox.Size = new Size(779, 57);
            comPortGroupBox.TabIndex = 2;
            comPortGroupBox.TabStop = false;
            comPortGroupBox.Text = "COM Port";
            comPortLabel.AutoSize = true;
            comPortLabel.Location = new Point(12, 27);
            comPortLabel.Name = "comPortLabel";
            comPortLabel.Size = new Size(180, 13);
            comPortLabel.TabIndex = 1;
            comPortLabel.Text = "Please select a communication port: ";
            comPortComboBox.FormattingEnabled = true;
            comPortComboBox.Location = new Point(198, 24);
            comPortComboBox.Name = "comPortComboBox";
            comPortComboBox.Size = new Size(121, 21);
            comPortComboBox.TabIndex = 0;
            progressGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressGroupBox.BackColor = SystemColors.Control;
            progressGroupBox.Controls.Add(operationTextLabel);
            progressGroupBox.Controls.Add(stepTextLabel);
            progressGroupBox.Controls.Add(operationLabel);
            progressGroupBox.Controls.Add(stepLabel);
            progressGroupBox.Controls.Add(operationProgressBar);
            progressGroupBox.Location = new Point(7, 471);
            progressGroupBox.Name = "progressGroupBox";
            progressGroupBox.Size = new Size(779, 153);
            progressGroupBox.TabIndex = 1;
            progressGroupBox.TabStop = false;
            progressGroupBox.Text = "Progress";
            operationTextLabel.AutoSize = true;
            operationTextLabel.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 238);
            operationTextLabel.Location = new Point(76, 54);
            operationTextLabel.Name = "operationTextLabel";
            operationTextLabel.Size = new Size(0, 20);
            operationTextLabel.TabIndex = 4;
            stepTextLabel.AutoSize = true;
            stepTextLabel.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 238);
            stepTextLabel.Location = new Point(76, 25);
            stepTextLabel.Name = "stepTextLabel";
            stepTextLabel.Size = new Size(0, 20);
            stepTextLabel.TabIndex = 3;
            operationLabel.AutoSize = true;
            operationLabel.Location = new Point(6, 59);
            operationLabel.Name = "operationLabel";
            operationLabel.Size = new Size(56, 13);
            operationLabel.TabIndex = 2;
            operationLabel.Text = "Operation:";
            stepLabel.AutoSize = true;
            stepLabel.Location = new Point(6, 30);
            stepLabel.Name = "stepLabel";
            stepLabel.Size = new Size(35, 13);
            stepLabel.TabIndex = 1;
            stepLabel.Text = "Step: ";
            operationProgressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            operationProgressBar.Location = new Point(4, 98);
            operationProgressBar.Name = "operationProgressBar";
            operationProgressBar.Size = new Size(771, 49);
            operationProgressBar.TabIndex = 0;
            stepsTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            stepsTabControl.HotTrack = true;
            stepsTabControl.Location = new Point(7, 20);
            stepsTabControl.Name = "stepsTabControl";
            stepsTabControl.SelectedIndex = 0;
            stepsTabControl.Size = new Size(779, 445);
            stepsTabControl.TabIndex = 0;
            AcceptButton = runButton;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(792, 766);
            Controls.Add(projectGroupBox);
            Controls.Add(menuStrip);
            DoubleBuffered = true;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = menuStrip;
            Name = "ExpertForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FlashMe Expert";
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            projectGroupBox.ResumeLayout(false);
            comPortGroupBox.ResumeLayout(false);
            comPortGroupBox.PerformLayout();
            progressGroupBox.ResumeLayout(false);
            progressGroupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

/*
 * Runs a flashing project step by step on a worker thread while the form shows the instructions,
 * the step count and the progress. Setting ProjectFileName deserializes the project and enables
 * Run. Run either starts ExecuteProject or, when the worker is waiting for the operator, releases
 * it through the wait handle. For each step the worker evaluates its condition in an SLang
 * environment, runs its operation, records the outcome under the step's label and checks its end
 * condition, and it sends UI changes back to the form with Invoke. Cancel and closing the window
 * set a locked stop flag, stop the current operation and wake a waiting worker so it can report
 * and exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using NLog;
using FlashMe.Flash_programming;
using Utility;
using FlashMe.Utility;
using SLang.Environment;
using SLang.Parsing;

namespace FlashMe.User_Interface
{
    // Flashme GUI in Dealer mode
    public class DealerForm : StartableForm
    {
        /// <summary>
        /// Guards shouldStop, which the UI thread writes and the worker reads; the field is used
        /// only through ShouldStop.
        /// </summary>
        private object syncLocker;
        /// <summary>
        /// The worker blocks on this before a step that does not auto-continue; Continue and Cancel
        /// set it to release one wait.
        /// </summary>
        private EventWaitHandle wh;
        /// <summary>
        /// Not null after construction: it starts as an unstarted thread and is replaced by a new
        /// one for each run after the previous one has ended, since a finished Thread cannot be
        /// started again.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// Set by GetProject; while it is null, LoadProject leaves Run hidden.
        /// </summary>
        private Project project;
        /// <summary>
        /// The step the worker is on. The worker writes it and CancelProject reads it to stop the
        /// step's operation and, for a step waiting on the operator, to wake the worker.
        /// </summary>
        private Step step;
        /// <summary>
        /// The operation reported by the current step's OperationBeginning event; CancelProject
        /// stops it as well.
        /// </summary>
        private Operation operation;
        private bool shouldStop;
        /// <summary>
        /// Set when the window closes, so a worker still running reports nothing to it.
        /// </summary>
        private volatile bool closed;

        /// <summary>
        /// Loads a project synchronously on the UI thread. The wait window is shown and refreshed
        /// first so that it paints before loading blocks the message loop. A load error is logged
        /// and reported, and the previous project and UI state are left as they were.
        /// </summary>
        public override string ProjectFileName
        {
            set
            {
                WaitNotificationWindow waitNotificationWindow = new WaitNotificationWindow(this);
                Focus();

                try
                {
                    waitNotificationWindow.Show();
                    waitNotificationWindow.Refresh();
                    GetProject(value);
                    LoadProject();
                }
                catch (Exception ex)
                {
                    logger.Info("Error opening project file! Error: " + ex.Message);
                    MessageBox.Show("Error opening project file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs in every case; the form is then re-activated so that focus returns from
                    // the topmost wait window.
                    waitNotificationWindow.Close();
                    Activate();
                    Focus();
                }
            }
        }

        public override string ComPortName
        {
            set
            {
                // A value that is not among the listed items is ignored, and the current selection
                // stays.
                if (comPortComboBox.Items.Contains(value))
                {
                    comPortComboBox.SelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Dealer mode does not take this setting: both accessors only show a notice, and the
        /// getter returns false.
        /// </summary>
        public override bool RefreshProject
        {
            get
            {
                MessageBox.Show("DEALER mode does not support this function!");
                return false;
            }
            set
            {
                MessageBox.Show("DEALER mode does not support this function!");
            }
        }

        /// <summary>
        /// Handled the same way as RefreshProject: a notice only, and false from the getter.
        /// </summary>
        public override bool AutoStart
        {
            get
            {
                MessageBox.Show("DEALER mode does not support this function!");
                return false;
            }
            set
            {
                MessageBox.Show("DEALER mode does not support this function!");
            }
        }

        /// <summary>
        /// Handled the same way as RefreshProject: a notice only, and false from the getter.
        /// </summary>
        public override bool AutoClose
        {
            get
            {
                MessageBox.Show("DEALER mode does not support this function!");
                return false;
            }
            set
            {
                MessageBox.Show("DEALER mode does not support this function!");
            }
        }

        /// <summary>
        /// Reads and writes go through syncLocker because CancelProject sets the flag on the UI
        /// thread while ExecuteProject polls it on the worker.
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
        /// Builds a file URI for a page in the process's current working directory at the time of
        /// the call, which is not necessarily the executable's folder.
        /// </summary>
        private Uri createFileUri(string fileName)
        {
            string currentFolderName = Directory.GetCurrentDirectory();
            return new Uri(string.Format("file:///{0}/{1}", currentFolderName, fileName));
        }

        /// <summary>
        /// Sets the buttons, port list, labels, browser and progress bar to match a working state.
        /// Values other than the four handled here leave the controls unchanged.
        /// </summary>
        private void SetUIControls(WorkingStates workingState)
        {
            switch (workingState)
            {
                // Before any project loads: both buttons are hidden, the port is locked and the
                // welcome page is shown.
                case WorkingStates.Initialize:
                    {
                        runButton.Text = "Run";
                        runButton.Enabled = false;
                        runButton.Visible = false;
                        runButton.BackColor = SystemColors.Control;

                        cancelButton.Enabled = false;
                        cancelButton.Visible = false;
                        cancelButton.BackColor = SystemColors.Control;

                        comPortComboBox.Enabled = false;

                        stepTextLabel.Text = "";
                        operationTextLabel.Text = "";

                        instructionsWebBrowser.Navigate(createFileUri("Welcome.htm"));
                        instructionsWebBrowser.Visible = true;

                        operationProgressBar.Value = 0;
                    }
                    break;
                // Project loaded and idle: Run is shown in green and the port can be selected.
                // Each of the worker's three report delegates returns the form to this state.
                case WorkingStates.LoadProject:
                    {
                        runButton.Text = "Run";
                        runButton.Enabled = true;
                        runButton.Visible = true;
                        runButton.BackColor = Color.LightGreen;

                        cancelButton.Enabled = false;
                        cancelButton.Visible = false;
                        cancelButton.BackColor = SystemColors.Control;

                        comPortComboBox.Enabled = true;

                        stepTextLabel.Text = "";
                        operationTextLabel.Text = "";

                        instructionsWebBrowser.Visible = true;

                        operationProgressBar.Value = 0;
                    }
                    break;
                // While a run is in progress only Cancel is offered and the port is locked; the
                // labels and the progress bar are left for the worker to update.
                case WorkingStates.RunProject:
                    {
                        runButton.Text = "Run";
                        runButton.Enabled = false;
                        runButton.Visible = false;
                        runButton.BackColor = SystemColors.Control;

                        cancelButton.Enabled = true;
                        cancelButton.Visible = true;
                        cancelButton.BackColor = SystemColors.Control;
                        cancelButton.BackColor = Color.LightSalmon;

                        comPortComboBox.Enabled = false;

                        instructionsWebBrowser.Visible = true;
                    }
                    break;
                // The worker is paused before a manual step. Run becomes Continue, and the port
                // stays selectable because the worker reads it only after it is released.
                case WorkingStates.AutoContinueFalse:
                    {
                        runButton.Text = "Continue";
                        runButton.Enabled = true;
                        runButton.Visible = true;
                        runButton.BackColor = Color.LightGreen;

                        cancelButton.Enabled = true;
                        cancelButton.Visible = true;
                        cancelButton.BackColor = Color.LightSalmon;

                        comPortComboBox.Enabled = true;
                    }
                    break;
            }            
        }

        /// <summary>
        /// Deserializes the XML file into Project.XmlProject and converts it with Project.FromXml.
        /// Any failure propagates to the ProjectFileName setter, which reports it.
        /// </summary>
        private void GetProject(string fileName)
        {
            FlashMe.Flash_programming.Project.XmlProject xmlProject;
            xmlProject = (FlashMe.Flash_programming.Project.XmlProject)global::Utility.SerializationMethods.XmlDeserialize(fileName, typeof(FlashMe.Flash_programming.Project.XmlProject));

            project = FlashMe.Flash_programming.Project.FromXml(xmlProject);

            // Update GUI
            projectGroupBox.Text = "Project: " + fileName;
        }

        /// <summary>
        /// Enables Run only when a project is loaded; with a null project the UI stays as it was.
        /// </summary>
        private void LoadProject()
        {
            if (project == null)
            {
                return;
            }
            SetUIControls(WorkingStates.LoadProject);
        }

        /// <summary>
        /// Both Run and Continue call this. Run is only shown in the LoadProject and
        /// AutoContinueFalse states, which match the two branches below: an idle worker is started
        /// and a waiting one is released.
        /// </summary>
        private void RunProject()
        {
            // The worker reads the selected port for each step.
            if (comPortComboBox.SelectedItem == null)
            {
                MessageBox.Show("No serial port selected!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cleared first so that an earlier cancel does not stop this run or this continue.
            ShouldStop = false;

            // In case of starting, initialize the worker thread
            if (workerThread.IsAlive == false)
            {
                // IsAlive is false both before the first run and after a run has ended.
                workerThread = new Thread(ExecuteProject);
            }

            // If the current state is wait or sleep or join, then wake it up
            if((workerThread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
            {
                // Releases the worker from wh.WaitOne; the AutoResetEvent resets itself after
                // releasing it.
                wh.Set();
            }
            else // Else start the thread
            {
                // Clears a Set that no wait consumed, such as one from cancelling a manual step
                // while its operation ran. Without this, the new run's first manual step would not
                // wait for the operator.
                wh.Reset();

                // A background thread, so a running worker does not keep the process alive after
                // the forms close.
                workerThread.IsBackground = true;
                workerThread.Priority = ThreadPriority.Normal;
                workerThread.Start();
            }

            SetUIControls(WorkingStates.RunProject);
        }

        /// <summary>
        /// Each return below follows a call to one of the three report delegates, and finishing the
        /// loop calls the success delegate. All three allow system sleep again, which is prevented
        /// before the first step.
        /// </summary>
        private void ExecuteProject()
        {
            Action invokeProjectFinish = delegate
            {
                // Skipped once the form has closed, so the worker does not Invoke on a disposed
                // window; sleep is allowed again either way.
                if (!closed) Invoke(new MethodInvoker(delegate
                {
                    MessageBox.Show("All steps were successfully finished.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    SetUIControls(WorkingStates.LoadProject);
                }));

                PowerManagement.AllowSleep();
            };

            Action<Exception> invokeExceptionHandler = delegate(Exception e)
            {
                if (!closed) Invoke(new MethodInvoker(delegate
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SetUIControls(WorkingStates.LoadProject);
                }));
                PowerManagement.AllowSleep();
            };

            Action invokeProjectCanceled = delegate
            {
                if (!closed) Invoke(new MethodInvoker(delegate
                {
                    MessageBox.Show("Operation canceled!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    SetUIControls(WorkingStates.LoadProject);
                }));
                PowerManagement.AllowSleep();
            };

            // Label results use these numbers. A step labelled X gets 0 (OK) on success, 1 (NOK)
            // on an optional failure, and 2 (NOP) when it is skipped or disabled, so that later
            // conditions parsed against this environment can compare X with OK, NOK or NOP.
            SEnvironment environment = new SEnvironment();
            environment.Associate("OK", new SLang.Values.SNumber(0d));
            environment.Associate("NOK", new SLang.Values.SNumber(1d));
            environment.Associate("NOP", new SLang.Values.SNumber(2d));

            PowerManagement.PreventSleep();
            // Example: with three steps where step 2 is disabled, step 1 runs, step 2 only records
            // NOP under its label, and step 3 runs with the label showing 3/3.
            for (int i = 0; i < project.Steps.Length; ++i)
            {
                step = project.Steps[i];
                var stepNumber = i + 1;
                logger.Info("Flashing step: " + stepNumber);

                if (step.Information.IsEnabled == false)
                {
                    logger.Info("Flashing step " + stepNumber + " skipped. " + "IsEnabled == false.");
                    // A step with an empty label records nothing in the environment.
                    if (step.Information.Label != "")
                    {
                        environment.Associate(step.Information.Label, new SLang.Values.SNumber(2d));
                    }
                    continue;
                }

                // The condition is parsed against the shared environment, so it can test the
                // labels of earlier steps. A false result skips the step in the same way as a
                // disabled one.
                if (SExpressionParser.Parse(step.Information.Condition, environment).Evaluate(null).ToBool() == false)
                {
                    logger.Info("Flashing step " + stepNumber + " skipped. " + "Condition evaluated to false.");
                    if (step.Information.Label != "")
                    {
                        environment.Associate(step.Information.Label, new SLang.Values.SNumber(2d));
                    }
                    continue;
                }

                // Shows the step's instruction page and its position counted from 1, so index 2 of
                // 6 shows as 3/6.
                Invoke(new MethodInvoker(delegate
                {
                    instructionsWebBrowser.Navigate(createFileUri(step.Operation.Instructions));
                    stepTextLabel.Text = (i + 1).ToString() + "/" + project.Steps.Length.ToString();
                }));

                // Inform operator of operation's description and wait for his reaction to proceed
                if (step.Information.ShouldAutoContinue == false)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        SetUIControls(WorkingStates.AutoContinueFalse);

                    }));
                    // Blocks until Continue or Cancel sets wh. Cancel also sets ShouldStop, which
                    // is checked next.
                    wh.WaitOne();

                    if (ShouldStop == true)
                    {
                        invokeProjectCanceled();
                        return;
                    }
                }

                // The form bounds and the port are read on the UI thread. The port is taken for
                // each step, so a change made while paused applies to the step that follows.
                Invoke(new MethodInvoker(delegate
                {
                    step.Operation.ParentFormRectangle = Bounds;
                    // RunProject starts or continues a run only with a port selected.
                    step.Operation.ProtocolSettings.ComPortName = ((SerialPortInfo)comPortComboBox.SelectedItem).Name;
                }));

                // Get notified when operation begins; removed again when the step ends, since the
                // same step runs again on the next run.
                EventHandler<OperationBeginningEventArgs> operationBeginning = delegate(object sender, OperationBeginningEventArgs e)
                {
                    operation = e.Operation;
                    operation.PercentCompletedChange += delegate(object operationSender, PercentCompletedEventArgs operationE)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            // Progress is rounded up, so 42.1 percent shows as 43.
                            operationProgressBar.Value = (int)Math.Ceiling(operationE.PercentCompleted);
                        }));
                    };

                    Invoke(new MethodInvoker(delegate
                    {
                        operationTextLabel.Text = operation.Name;
                    }));
                };
                step.Operation.OperationBeginning += operationBeginning;

                // Invoke the operation.
                try
                {
                    // When Execute returns false, a stopped operation means cancel, an optional
                    // step records NOK and the run moves on, and any other step ends the run with
                    // an error. When it returns true, the operation either skipped (NOP) or
                    // succeeded (OK).
                    if (step.Operation.Execute() == false)
                    {
                        if (step.Operation.IsStopped)
                        {
                            invokeProjectCanceled();
                            return;
                        }
                        else if (step.Information.IsOptional)
                        {
                            if (step.Information.Label != "")
                            {
                                environment.Associate(step.Information.Label, new SLang.Values.SNumber(1d));
                            }
                            logger.Info("Step failed." + " " + "Is Optional." + " " + "Will continue.");
                        }
                        else
                        {
                            logger.Info("Step failed.");
                            invokeExceptionHandler(new Exception("Step failed!"));
                            return;
                        }

                    }
                    else
                    {
                        if (step.Operation.IsSkipped)
                        {
                            if (step.Information.Label != "")
                            {
                                environment.Associate(step.Information.Label, new SLang.Values.SNumber(2d));
                            }
                            logger.Info("Flashing step " + stepNumber + " skipped.");
                        }
                        else
                        {
                            if (step.Information.Label != "")
                            {
                                environment.Associate(step.Information.Label, new SLang.Values.SNumber(0d));
                            }
                            logger.Info("Flashing step " + stepNumber + " OK.");
                        }
                    }


                }
                catch (Exception e)
                {
                    // An exception from the operation ends the run and shows its message.
                    invokeExceptionHandler(e);
                    return;
                }
                finally
                {
                    step.Operation.OperationBeginning -= operationBeginning;
                }

                // True if the operation has been stopped
                if (ShouldStop == true)
                {
                    // Catches a cancel that came while the operation ran but did not make Execute
                    // return false with IsStopped set.
                    invokeProjectCanceled();
                    return;
                }
                // if endCondition does not evaluate to true, stop
                else if (step.Information.EndCondition != ""
                    && SExpressionParser.Parse(step.Information.EndCondition, environment).Evaluate(null).ToBool() == false)
                {
                    // An empty end condition passes. A false one ends the run and shows the step's
                    // EndConditionFailText.
                    logger.Info("EndCondition failed.");
                    invokeExceptionHandler(new Exception(step.Information.EndConditionFailText));
                    return;
                }

                // If we are here then the operation was successful.
                // Proceed the next operation.
            }

            // All steps are done
            invokeProjectFinish();
        }

        /// <summary>
        /// Called on the UI thread by Cancel and by OnClosed. The flag is set before the worker is
        /// woken, so the worker sees the stop as soon as WaitOne returns. Both the step's operation
        /// and the one reported by OperationBeginning are stopped.
        /// </summary>
        private void CancelProject()
        {
            ShouldStop = true;
            if(step != null)
            {
                step.Operation.Stop();
                if(step.Information.ShouldAutoContinue == false)
                {
                    wh.Set();
                }
            }

            if(operation != null)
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

        /// <summary>
        /// Cancels only while a run is in progress. closed is set first so that the worker's final
        /// report skips the form.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // In case of closing the window while it is working, cancel the operation.
            if (workerThread.IsAlive == true)
            {
                closed = true;
                CancelProject();
            }
        }

        private void InitializeControls()
        {
            SuspendLayout();

            // Widen the title for the running version of the application
            Text += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(2);

            // List of serial ports.
            List<SerialPortInfo> availablePorts = SerialPortInfo.GetAvailablePorts();
            // With no ports the list stays empty and nothing is selected, so Run reports that no
            // port is selected.
            if (availablePorts.Count > 0)
            {
                comPortComboBox.Items.AddRange(availablePorts.ToArray());
                comPortComboBox.SelectedIndex = 0;
            }

            // If there is a measurement instrument suggest that port
            foreach (SerialPortInfo portInfo in availablePorts)
            {
                // Case-insensitive match on both words; when several ports match, the last one in
                // the list is selected.
                if (portInfo.Description.ToLowerInvariant().Contains("measurement")
                    && portInfo.Description.ToLowerInvariant().Contains("instrument"))
                {
                    comPortComboBox.SelectedItem = portInfo;
                }
            }

            // The list is rebuilt each time it drops down, so ports attached after startup appear.
            comPortComboBox.DropDown += OnComPortComboBoxDropDown;

            SetUIControls(WorkingStates.Initialize);

            stepTextLabel.Text = "";
            operationTextLabel.Text = "";

            ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the list with new SerialPortInfo objects, so the previous choice is matched
        /// again by Name rather than by reference. If that port is gone the first port is selected;
        /// if no ports remain, the list is empty with no selection.
        /// </summary>
        private void OnComPortComboBoxDropDown(object sender, EventArgs e)
        {
            SerialPortInfo selectedItem = comPortComboBox.SelectedItem as SerialPortInfo;

            comPortComboBox.Items.Clear();

            List<SerialPortInfo> availablePorts = SerialPortInfo.GetAvailablePorts();
            if (availablePorts.Count > 0)
            {
                comPortComboBox.Items.AddRange(availablePorts.ToArray());
                for(int i = 0; i < comPortComboBox.Items.Count; i++)
                {
                    if (selectedItem != null && ((SerialPortInfo)comPortComboBox.Items[i]).Name == selectedItem.Name)
                    {
                        comPortComboBox.SelectedItem = comPortComboBox.Items[i];
                        return;
                    }
                }

                comPortComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// workerThread is created unstarted so that the IsAlive checks in RunProject and OnClosed
        /// need no null test. The control setup runs before the sync objects exist and does not use
        /// them.
        /// </summary>
        private void Initialize()
        {
            StartPosition = FormStartPosition.CenterScreen;

            // General dealer controls initialization.
            // These can only be initialized after all controls have been initialized.
            InitializeControls();

            syncLocker = new object();
            // Starts unsignalled, so the first WaitOne blocks.
            wh = new AutoResetEvent(false);
            workerThread = new Thread(ExecuteProject);
        }

        /// <summary>
        /// The designer controls must exist before Initialize configures them.
        /// </summary>
        public DealerForm()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox projectGroupBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button runButton;
        private System.Windows.Forms.GroupBox comPortGroupBox;
        private System.Windows.Forms.Label comPortLabel;
        private System.Windows.Forms.ComboBox comPortComboBox;
        private System.Windows.Forms.GroupBox progressGroupBox;
        private System.Windows.Forms.Label operationTextLabel;
        private System.Windows.Forms.Label stepTextLabel;
        private System.Windows.Forms.Label operationLabel;
        private System.Windows.Forms.Label stepLabel;
        private System.Windows.Forms.ProgressBar operationProgressBar;
        private System.Windows.Forms.GroupBox instructionsGroupBox;
        private System.Windows.Forms.WebBrowser instructionsWebBrowser;   

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DealerForm));
            this.projectGroupBox = new System.Windows.Forms.GroupBox();
            this.instructionsGroupBox = new System.Windows.Forms.GroupBox();
            this.instructionsWebBrowser = new System.Windows.Forms.WebBrowser();
            this.comPortGroupBox = new System.Windows.Forms.GroupBox();
            this.comPortLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.comPortComboBox = new System.Windows.Forms.ComboBox();
            this.runButton = new System.Windows.Forms.Button();
            this.progressGroupBox = new System.Windows.Forms.GroupBox();
            this.operationTextLabel = new System.Windows.Forms.Label();
            this.stepTextLabel = new System.Windows.Forms.Label();
            this.operationLabel = new System.Windows.Forms.Label();
            this.stepLabel = new System.Windows.Forms.Label();
            this.operationProgressBar = new System.Windows.Forms.ProgressBar();
            this.projectGroupBox.SuspendLayout();
            this.instructionsGroupBox.SuspendLayout();
            this.comPortGroupBox.SuspendLayout();
            this.progressGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // projectGroupBox
            // 
            this.projectGroupBox.Controls.Add(this.instructionsGroupBox);
            this.projectGroupBox.Controls.Add(this.comPortGroupBox);
            this.projectGroupBox.Controls.Add(this.progressGroupBox);
            this.projectGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.projectGroupBox.Font = new System.Drawing.Font("Cambria", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.projectGroupBox.Location = new System.Drawing.Point(0, 0);
            this.projectGroupBox.Name = "projectGroupBox";
            this.projectGroupBox.Size = new System.Drawing.Size(784, 562);
            this.projectGroupBox.TabIndex = 3;
            this.projectGroupBox.TabStop = false;
            this.projectGroupBox.Text = "Project";
            // 
            // instructionsGroupBox
            // 
            this.instructionsGroupBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.instructionsGroupBox.Controls.Add(this.instructionsWebBrowser);
            this.instructionsGroupBox.Font = new System.Drawing.Font("Cambria", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.instructionsGroupBox.Location = new System.Drawing.Point(7, 20);
            this.instructionsGroupBox.Name = "instructionsGroupBox";
            this.instructionsGroupBox.Size = new System.Drawing.Size(770, 365);
            this.instructionsGroupBox.TabIndex = 5;
            this.instructionsGroupBox.TabStop = false;
            this.instructionsGroupBox.Text = "Instructions";
            // 
            // instructionsWebBrowser
            // 
            this.instructionsWebBrowser.AllowWebBrowserDrop = false;
            this.instructionsWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instructionsWebBrowser.IsWebBrowserContextMenuEnabled = false;
            this.instructionsWebBrowser.Location = new System.Drawing.Point(3, 19);
            this.instructionsWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.instructionsWebBrowser.Name = "instructionsWebBrowser";
            this.instructionsWebBrowser.Size = new System.Drawing.Size(764, 343);
            this.instructionsWebBrowser.TabIndex = 0;
            // 
            // comPortGroupBox
            // 
            this.comPortGroupBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comPortGroupBox.Controls.Add(this.comPortLabel);
            this.comPortGroupBox.Controls.Add(this.cancelButton);
            this.comPortGroupBox.Controls.Add(this.comPortComboBox);
            this.comPortGroupBox.Controls.Add(this.runButton);
            this.comPortGroupBox.Font = new System.Drawing.Font("Cambria", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.comPortGroupBox.Location = new System.Drawing.Point(7, 499);
            this.comPortGroupBox.Name = "comPortGroupBox";
            this.comPortGroupBox.Size = new System.Drawing.Size(771, 57);
            this.comPortGroupBox.TabIndex = 2;
            this.comPortGroupBox.TabStop = false;
            this.comPortGroupBox.Text = "COM Port";
            // 
            // comPortLabel
            // 
            this.comPortLabel.AutoSize = true;
            this.comPortLabel.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.comPortLabel.Location = new System.Drawing.Point(12, 27);
            this.comPortLabel.Name = "comPortLabel";
            this.comPortLabel.Size = new System.Drawing.Size(180, 13);
            this.comPortLabel.TabIndex = 1;
            this.comPortLabel.Text = "Please select a communication port: ";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.cancelButton.Font = new System.Drawing.Font("Calibri", 11.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.cancelButton.Location = new System.Drawing.Point(643, 11);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(116, 40);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // comPortComboBox
            // 
            this.comPortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comPortComboBox.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.comPortComboBox.FormattingEnabled = true;
            this.comPortComboBox.Location = new System.Drawing.Point(198, 24);
            this.comPortComboBox.Name = "comPortComboBox";
            this.comPortComboBox.Size = new System.Drawing.Size(289, 23);
            this.comPortComboBox.TabIndex = 0;
            // 
            // runButton
            // 
            this.runButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.runButton.Font = new System.Drawing.Font("Calibri", 11.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.runButton.Location = new System.Drawing.Point(521, 11);
            this.runButton.Name = "runButton";
            this.runButton.Size = new System.Drawing.Size(116, 40);
            this.runButton.TabIndex = 3;
            this.runButton.Text = "Run";
            this.runButton.UseVisualStyleBackColor = true;
            this.runButton.Click += new System.EventHandler(this.OnStartButtonClick);
            // 
            // progressGroupBox
            // 
            this.progressGroupBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.progressGroupBox.Controls.Add(this.operationTextLabel);
            this.progressGroupBox.Controls.Add(this.stepTextLabel);
            this.progressGroupBox.Controls.Add(this.operationLabel);
            this.progressGroupBox.Controls.Add(this.stepLabel);
            this.progressGroupBox.Controls.Add(this.operationProgressBar);
            this.progressGroupBox.Font = new System.Drawing.Font("Cambria", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.progressGroupBox.Location = new System.Drawing.Point(7, 391);
            this.progressGroupBox.Name = "progressGroupBox";
            this.progressGroupBox.Size = new System.Drawing.Size(771, 102);
            this.progressGroupBox.TabIndex = 1;
            this.progressGroupBox.TabStop = false;
            this.progressGroupBox.Text = "Progress";
            // 
            // operationTextLabel
            // 
            this.operationTextLabel.AutoSize = true;
            this.operationTextLabel.Font = new System.Drawing.Font("Calibri", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.operationTextLabel.Location = new System.Drawing.Point(69, 40);
            this.operationTextLabel.Name = "operationTextLabel";
            this.operationTextLabel.Size = new System.Drawing.Size(54, 15);
            this.operationTextLabel.TabIndex = 4;
            this.operationTextLabel.Text = "Program";
            // 
            // stepTextLabel
            // 
            this.stepTextLabel.AutoSize = true;
            this.stepTextLabel.Font = new System.Drawing.Font("Calibri", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.stepTextLabel.Location = new System.Drawing.Point(69, 18);
            this.stepTextLabel.Name = "stepTextLabel";
            this.stepTextLabel.Size = new System.Drawing.Size(27, 15);
            this.stepTextLabel.TabIndex = 3;
            this.stepTextLabel.Text = "5/6";
            // 
            // operationLabel
            // 
            this.operationLabel.AutoSize = true;
            this.operationLabel.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.operationLabel.Location = new System.Drawing.Point(6, 42);
            this.operationLabel.Name = "operationLabel";
            this.operationLabel.Size = new System.Drawing.Size(57, 13);
            this.operationLabel.TabIndex = 2;
            this.operationLabel.Text = "Operation:";
            // 
            // stepLabel
            // 
            this.stepLabel.AutoSize = true;
            this.stepLabel.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.stepLabel.Location = new System.Drawing.Point(6, 20);
            this.stepLabel.Name = "stepLabel";
            this.stepLabel.Size = new System.Drawing.Size(33, 13);
            this.stepLabel.TabIndex = 1;
            this.stepLabel.Text = "Step: ";
            // 
            // operationProgressBar
            // 
            this.operationProgressBar.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.operationProgressBar.Location = new System.Drawing.Point(9, 66);
            this.operationProgressBar.Name = "operationProgressBar";
            this.operationProgressBar.Size = new System.Drawing.Size(758, 30);
            this.operationProgressBar.TabIndex = 0;
            // 
            // DealerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.projectGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DealerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FlashMe";
            this.projectGroupBox.ResumeLayout(false);
            this.instructionsGroupBox.ResumeLayout(false);
            this.comPortGroupBox.ResumeLayout(false);
            this.comPortGroupBox.PerformLayout();
            this.progressGroupBox.ResumeLayout(false);
            this.progressGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Named NLog logger for step results and load errors.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("DealerForm");
    }
}

/*
 * Runs a configured program as a step and judges it by its exit code. After a pre-delay the
 * process starts through the shell in the program's own folder, its main window is pushed to the
 * front, and the step blocks until the program exits. Only an exit code equal to successCode
 * counts as success; the post-delay follows, then 100% is reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;


namespace FlashMe.Flash_programming
{
    public class RunExternalApplicationOperation : Operation
    {
        /// <summary>
        /// Both delays are milliseconds passed to Thread.Sleep.
        /// </summary>
        private int delayBeforeStart;
        private int delayAfterEnd;
        private string application;
        private string arguments;
        private int successCode;

        public override string Name
        {
            get { return "Running an external application"; }
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        private bool RunExternalApplication()
        {
            SetPercentCompleted(0);

            using Process process = new Process();
            process.StartInfo.FileName = application;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = true;
            // The working directory is the folder part of the application path, so relative files
            // the program opens resolve next to it.
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(application);

            //wait before starting the process
            System.Threading.Thread.Sleep(delayBeforeStart);
            process.Start();

            //bring process to the front.
            IntPtr handle = process.MainWindowHandle;
            SetForegroundWindow(handle);



            //wait until process is finished
            process.WaitForExit();
            // A mismatched exit code returns at once, with no post-delay and progress left at 0%.
            if (process.ExitCode != successCode)
            {
                return false;
            }

            //delay after exit
            System.Threading.Thread.Sleep(delayAfterEnd);
            SetPercentCompleted(100);

            return true;
        }

        public override bool Execute()
        {
            // The base result is ignored; only the application's outcome decides.
            base.Execute();
            return RunExternalApplication();
        }

        public RunExternalApplicationOperation(int delayBeforeStart, int delayAfterEnd, string application, string arguments, int successCode)
        {
            this.delayBeforeStart = delayBeforeStart;
            this.delayAfterEnd = delayAfterEnd;
            this.application = application;
            this.arguments = arguments;
            this.successCode = successCode;
        }

    }
}

using System;
using System.Diagnostics;
using NLog;

namespace FlashMe.Flash_programming
{
    class XCPIsp
    {
        /// <summary>
        /// Returns true when it has consumed a line, which keeps that line out of the log.
        /// </summary>
        public delegate bool LineProcessor(string line);
        public delegate void ReportPercentage(double pecentage);

        private static readonly Logger logger = LogManager.GetLogger("XCPIsp");

        public XCPIsp(IIspConnection ispConnection)
        {
            var socketServer = new XCPSocketServer();
            socketServer.StartServer(ispConnection);
        }

        public bool WriteFileToExternalFlash(string filename, ReportPercentage percentageCallback)
        {
            return ExecuteBootCommander(filename, (string line) =>
            {
                // Example: "Programming 42%" finds '%', walks back over the digits to "42" and
                // reports 42; a '%' at the start or with no digits before it leaves the line
                // unhandled.
                int percentagePosition = line.IndexOf("%");
                if (percentagePosition > 0)
                {
                    int numStart = percentagePosition;
                    // Find the start of the number by searching backward
                    while (numStart > 0 && Char.IsDigit(line[numStart - 1]))
                    {
                        numStart--;
                    }

                    if (numStart != percentagePosition && Int32.TryParse(line.Substring(numStart, percentagePosition - numStart), out int percentage))
                    {
                        percentageCallback(percentage);
                        logger.Info($"{percentage}%");
                        return true;
                    }
                }
                return false; // Not handled by this LineProcessor, logger will log
            });
        }

        // Helper which executes BootCommander without any handling of progress updates
        private bool ExecuteBootCommander(string flags)
        {
            return ExecuteBootCommander(flags, (string line) => { return false; }); //logger will log
        }

        private bool ExecuteBootCommander(string flags, LineProcessor lineProcessCb)
        {
            try
            {
                string timeoutFlags = $"-t1={XCPSocketServer.T1} "; // T1 - max. communnication response time
                timeoutFlags      += $"-t3={XCPSocketServer.T3} "; // T3 - max. program / erase time
                timeoutFlags      += $"-t4={XCPSocketServer.T4} "; // T4 - max. flash erase time
                timeoutFlags      += $"-t5={XCPSocketServer.T5} "; // T5 - max. reset to boot mode delay time
                timeoutFlags      += $"-t6={XCPSocketServer.T6} "; // T6 - max. Gap between two frames

                using Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = "BootCommander.exe";
                // The port is read from the static field at this moment, and the server thread
                // raises that field each time a bind fails; flags, here the file name, go last as
                // given.
                p.StartInfo.Arguments = $"-t=xcp_net {timeoutFlags} -a=127.0.0.1 -p={XCPSocketServer.Port} {flags}";
                p.StartInfo.CreateNoWindow = true;
                // Output is read asynchronously after BeginOutputReadLine, so the handler below
                // runs once per line on another thread.
                p.StartInfo.RedirectStandardOutput = true;
                int responseStatus = 0;

                p.OutputDataReceived += (object s, DataReceivedEventArgs e) => {
                    if (!String.IsNullOrEmpty(e.Data) && !lineProcessCb(e.Data))
                    {
                        logger.Info(e.Data ?? "");
                    }
                };
                p.Start();
                p.BeginOutputReadLine(); // Started
                p.WaitForExit();

                int exitCode = p.ExitCode;
                bool success = (exitCode == 0 && responseStatus == 0);

                logger.Info($"BootCommander result code: {exitCode}, Response status: {responseStatus}");
                return success;
            }
            catch (Exception e)
            {
                // Exceptions, such as a missing executable, are logged and reported as failure.
                logger.Error(e.Message);
                return false;
            }
        }

    }
}

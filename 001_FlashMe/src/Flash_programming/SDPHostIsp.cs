/*
 * Drives the sdphost.exe tool, starting one hidden process per command, over either a USB HID path
 * or a serial port. The constructor fixes the interface flag that prefixes every command line.
 * Synchronize polls status, WriteFileToMemory loads a file while turning percentage output into
 * callbacks, and Go jumps to an address. All of them end in ExecuteSDPHostCommand, where exit code
 * 0 means success.
 */
using NLog;
using System.Diagnostics;
using FlashMe.Utility;

namespace FlashMe.Flash_programming
{
    internal class SDPHostIsp
    {
        /// <summary>
        /// Returns true when it has consumed an output line; false lets ExecuteSDPHostCommand log
        /// the line as it is.
        /// </summary>
        public delegate bool LineProcessor(string line);
        public delegate void ReportPercentage(double pecentage);

        static private readonly Logger logger = LogManager.GetLogger("SDPHostIsp");

        string interfaceFlag;

        public SDPHostIsp(string interfaceName)
        {
            // Names containing "Port" are mapped through HidComPort.GetHidOnUsbPort and passed
            // quoted after -u. Any other name goes unquoted after -p.
            if (interfaceName.Contains("Port"))
            {
                interfaceName = HidComPort.GetHidOnUsbPort(interfaceName);
                interfaceFlag = "-u \"" + interfaceName + "\"";
            }
            else
            {
                interfaceFlag = "-p " + interfaceName;
            }
        }

        public bool Synchronize()
        {
            bool synced = false;
            // Makes up to five error-status attempts, 200 ms apart. The pause also follows the
            // fifth failure, so a total failure costs five tool runs plus 1 s of sleep.
            for (int i = 0; i < 5; i++)
            {
                synced = ExecuteSDPHostCommand("-- error-status");

                if (synced)
                {
                    break;
                }

                System.Threading.Thread.Sleep(200);
            }
            return synced;
        }

        public bool WriteFileToMemory(uint address, string filename, ReportPercentage percentageCallback)
        {
            // The address is formatted in decimal, and the file name is quoted so a path with
            // spaces stays one argument.
            return ExecuteSDPHostCommand(string.Format("-- write-file {0} \"{1}\"", address, filename),
                delegate (string line)
                {
                    int i = 0;
                    // Scans back from the first '%' over digits, so "Sending 42% done" yields 42.
                    // A '%' at position 0, or one with no digit before it, leaves the line to be
                    // logged instead.
                    int percentPos = line.IndexOf("%");
                    if (percentPos > 0)
                    {
                        for (i = percentPos; i > 0 && char.IsDigit(line[i - 1]); i--) ;
                        if (i != percentPos)
                        {
                            int percentage = 0;
                            if (int.TryParse(line.Substring(i, percentPos - i), out percentage))
                            {
                                percentageCallback(percentage);

                                logger.Info(string.Format("{0}%", percentage));
                                return true;
                            }
                        }
                    }

                    return false;
                }
            );
        }

        public bool Go(uint address)
        {
            var result = ExecuteSDPHostCommand(string.Format("-- jump-address {0}", address));
            System.Threading.Thread.Sleep(1000); // wait so we will not disconnect to early
            return result;
        }

        private bool ExecuteSDPHostCommand(string flags)
        {
            // This processor never claims a line, so every non-empty output line is logged.
            return ExecuteSDPHostCommand(flags, delegate (string line) { return false; });
        }

        private bool ExecuteSDPHostCommand(string flags, LineProcessor lineProcessCb)
        {
            try
            {
                using var proc = new Process
                {
                    StartInfo =
                        {
                            UseShellExecute=false,
                            FileName=
                            "sdphost.exe",
                            Arguments=
                            interfaceFlag + " " + flags,
                            CreateNoWindow=true,
                            RedirectStandardOutput = true,
                        },
                };
                // Called once per redirected output line; empty lines and the end-of-stream null
                // are skipped.
                proc.OutputDataReceived += delegate (object s, DataReceivedEventArgs e)
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        if (!lineProcessCb(e.Data))
                        {
                            logger.Info(e.Data ?? "");
                        }
                    }
                };
                proc.Start();

                proc.BeginOutputReadLine();

                // The parameterless WaitForExit also waits for the redirected output to be fully
                // delivered, so all lines are handled before the exit code is read.
                proc.WaitForExit();
                var exitCode = proc.ExitCode;
                var success = exitCode == 0;

                logger.Info(string.Format("SDPhost Result code: {0}", proc.ExitCode));
                return success;
            }
            catch (System.Exception e)
            {
                // Any failure to start or run the tool, such as sdphost.exe not being found, is
                // logged and reported as false.
                logger.Error(e.Message);
                return false;
            }
        }
    }
}

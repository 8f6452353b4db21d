using System;
using System.Diagnostics;
using System.IO.Ports;
using FlashMe.Utility;
using NLog;

namespace FlashMe.Flash_programming {
	/// <summary>
	/// Runs blhost.exe as a separate process for each command, with the interface flag in front of
	/// every argument list. Each public method returns false at the first failed command.
	/// </summary>
	class BlHostIsp {
		private static readonly Logger logger = LogManager.GetLogger("BLHostIsp");
		private string interfaceFlag;

		public delegate bool LineProcessor(string line);
		public delegate void ReportPercentage(double pecentage);

		public BlHostIsp(string interfaceName) {
			// Names containing "Port" are mapped through HidComPort.GetHidOnUsbPort and passed
			// quoted with -u. Any other name is passed unchanged with -p.
			if(interfaceName.Contains("Port")) {
				interfaceName = HidComPort.GetHidOnUsbPort(interfaceName);
				interfaceFlag = "-u \"" + interfaceName + "\"";
			}
			else 
				interfaceFlag = "-p " + interfaceName;
		}

		public bool Synchronize() {
			return ExecuteBlHostCommand("-- get-property 1");
		}

		/// <summary>
		/// The same three set-up commands as in WriteFileToExternalFlash, in the same order, and
		/// all must succeed before the erase. Only the erase passes -t 50000; the other commands
		/// use blhost's default timeout.
		/// </summary>
		public bool EraseExternalFlash() {
			//Set Flexspi NOR configuration option
			if(!ExecuteBlHostCommand("-- fill-memory 538976256 4 3221225479")) return false;

			//Set QuadSpi0 Mux settings
			if(!ExecuteBlHostCommand("-- fill-memory 538976260 4 0")) return false;

			//Configure memories
			if(!ExecuteBlHostCommand("-- configure-memory 9 538976256")) return false;

			//Erase all flash
			return ExecuteBlHostCommand("-t 50000 -- flash-erase-all 0x09");
		}

		public bool WriteFileToExternalFlash(string filename,ReportPercentage percentageCallback) {
			//Set Flexspi NOR configuration option
			if(!ExecuteBlHostCommand("-- fill-memory 538976256 4 3221225479")) return false;

			//Set QuadSpi0 Mux settings
			if(!ExecuteBlHostCommand("-- fill-memory 538976260 4 0")) return false;

			//Configure memories
			if(!ExecuteBlHostCommand("-- configure-memory 9 538976256")) {
				//Note: Work around, if this command fails, try the 'old'
				//command(write to memory) and re-try the configure-memory command
				if(!ExecuteBlHostCommand("-- fill-memory 0x20202000 0x4 0xC0200007")) return false;
				// Retries configure-memory once after the fallback write. If either of these
				// fails, the image is not written.
				if(!ExecuteBlHostCommand("-- configure-memory 9 538976256")) return false;
				//End of work around
			}

			//Write image
			return ExecuteBlHostCommand("-- flash-image \"" + filename + "\" erase 0x09",(string line) => {
				// Takes the digits right before the first '%' on the line, so "... 42% ..."
				// reports 42. Returning true marks the line as handled, so it is not logged again
				// as raw output. A line with '%' at index 0 or with no digits before it is logged
				// as usual.
				Int32 indexOfPercentage = line.IndexOf("%");

				if(indexOfPercentage > 0) {
					Int32 index = indexOfPercentage;

					while(index > 0 && Char.IsDigit(line[index - 1])) index--;

					if(index != indexOfPercentage) {
						Int32 percentage;
						if(Int32.TryParse(line.Substring(index, indexOfPercentage - index), out percentage)) {
							percentageCallback(percentage);
                            logger.Info($"{percentage}%");
							return true;
						}
					}
				}

				return false;
			});
		}

		public bool Go(UInt32 address) {
			//Reset firmware
			return ExecuteBlHostCommand($"-- jump-address {address}");
		}

		/// <summary>
		/// The third write comes after a 500 ms pause, and its result is not checked, so the return
		/// value reflects only the first two writes.
		/// </summary>
		public bool Reset() {
			bool success = ExecuteBlHostCommand("-- fill-memory 0x401BC004 4 0x20000000");
			if(success) success = ExecuteBlHostCommand("-- fill-memory 0x401BC084 4 0x20000000");

			//Delay some time before resetting
			if(success) {
				System.Threading.Thread.Sleep(500);
				ExecuteBlHostCommand("-- fill-memory 0x401BC088 4 0x20000000");
			}

			return success;
		}

		/// <summary>
		/// Run the blhost application
		/// </summary>
		/// <param name="flags">Following the first flag -u, -p or -s</param>
		/// <returns>true if the app terminated with result code 0 and the bl had a success, false is an exception occurs or the app terminated unsuccesfully</returns>
		private bool ExecuteBlHostCommand(string flags) {
			// With no line processor, every non-empty output line is logged.
			return ExecuteBlHostCommand(flags, (string line) => false);
		}

		private bool ExecuteBlHostCommand(string flags,LineProcessor lineProcessCb) {
			int responseStatus; //This code gets set after the blhost command
			bool success;

			try {
				using Process myProcess = new System.Diagnostics.Process();
				myProcess.StartInfo.UseShellExecute = false;
				myProcess.StartInfo.FileName = "blhost.exe";
				myProcess.StartInfo.Arguments = interfaceFlag + " " + flags;
				myProcess.StartInfo.CreateNoWindow = true;
				myProcess.StartInfo.RedirectStandardOutput = true;
				responseStatus = 0;

				// Runs on a thread-pool thread as lines arrive. responseStatus keeps the value from
				// the last "Response status = " line seen.
				myProcess.OutputDataReceived += (object s, DataReceivedEventArgs e) => {
					if(!string.IsNullOrEmpty(e.Data)) {
						if(!lineProcessCb(e.Data)) {
							logger.Info(e.Data ?? "");
						}
						// Checks for the last comand response, this is the only one that would affect the result
						string match = "Response status = ";
						string line = e.Data;
						int matchIdx = line.IndexOf(match);
						if(matchIdx > -1) {
							int start = matchIdx + match.Length;
							int end = start;
							while(end < line.Length && char.IsDigit(line[end])) end++; // Sets end index at first non-digit char
							Int32.TryParse(line.Substring(start, end - start), out responseStatus); // If parsing fails the out parameter is set to 0
						}
					}
				};

				myProcess.Start();
				myProcess.BeginOutputReadLine();
				// WaitForExit() without a timeout also waits for the redirected output to end, so
				// responseStatus is final when it is read below. It blocks until blhost exits.
				myProcess.WaitForExit();

				int exitCode = myProcess.ExitCode;

				// Success needs both a process exit code of 0 and a response status of 0.
				success = (exitCode == 0  && responseStatus == 0);
				logger.Info($"BLhost Result code: {exitCode}, Response status: {responseStatus}");
			}
			catch(Exception ex) {
				//There was a problem calling the application: (System.Exception, System.InvalidOperationException, System.ComponentModel.Win32Exception)
				logger.Error(ex.Message);
				return false;
			}

			return success;
		}
	}
}

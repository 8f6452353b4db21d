/*
 * Runs one configured flashing step. FromXml builds the protocol, target and operation settings,
 * and Execute picks one private Use routine from the protocol type and the destination distance.
 * Most routines open a link, which is a host serial port, a chain of MBL nodes over FlashNet, or a
 * host tool object. They then bring the target into its loader, take the first TargetSettings
 * whose select condition evaluates true, and run the enabled sub-operations in a fixed order,
 * raising OperationBeginning before each one. The small ISObject classes feed version, id and
 * hex-file facts into the condition language used for that choice. Each routine returns false on a
 * failed or stopped step, and its out flag tells Execute whether to call Skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using FlashMe.Flash_programming;
using System.IO.Ports;
using System.Drawing;
using FlashMe.File_parsers;
using System.Threading;
using Utility;
using System.Windows.Forms;
using SLang.Parsing;
using SLang.Base;
using SLang.Values;
using SLang.Environment;
using System.Xml.Schema;

namespace FlashMe.Flash_programming
{
	/// <summary>
	/// Covers reading from xml, executing and models needed to perform spesific flash operations
	/// </summary>
	public class StepOperation : Operation
	{
		/// <summary>
		/// This is the xml composition class for StepOperation
		/// </summary>
		[XmlRoot("StepOperation")]
		public class XmlStepOperation
		{
			/// <summary>
			/// Choose the protocol that we are using and its settings
			/// </summary>
			[XmlElement(ElementName = "ProtocolSettings")]
			public ProtocolSettings.XmlProtocolSettings ProtocolSettings
			= new ProtocolSettings.XmlProtocolSettings();

			/// <summary>
			/// An array of target settings for target information and different programming operations
			/// </summary>
			[XmlArray(ElementName = "TargetsSettings"),
			XmlArrayItem(ElementName = "TargetSettings")]
			public TargetSettings.XmlTargetSettings[] TargetsSettings
			= new TargetSettings.XmlTargetSettings[]
				{ new TargetSettings.XmlTargetSettings() };

			/// <summary>
			/// Different operations settings for specific operations when using isp or bootloader commands
			/// </summary>
			[XmlElement(ElementName = "OperationsSettings")]
			public OperationsSettings.XmlOperationsSettings OperationsSettings
			= new OperationsSettings.XmlOperationsSettings();

			/// <summary>
			/// For step operation description
			/// </summary>
			[XmlElement(ElementName = "Description")]
			public string Description
			= "";

			/// <summary>
			/// For step operation instructions
			/// </summary>
			[XmlElement(ElementName = "Instructions")]
			public string Instructions
			= "";

		}

		/// <summary>
		/// Every routine writes its progress and failures through this logger at Info level; only
		/// the distance checks in Execute log at Error.
		/// </summary>
		private static NLog.Logger logger = NLog.LogManager.GetLogger("StepOperation");

		/// <summary>
		/// Rate every MBL chain is opened at and set back to. The host port starts here before the
		/// chain is raised to ProtocolSettings.BaudRate, and Initialize also uses it as the default
		/// protocol rate.
		/// </summary>
		private const int DEFAULT_BAUD_RATE = 9600;

		/// <summary>
		/// GetVersions accepts protocol versions from MIN to MAX inclusive. A reply of 1 to 4
		/// passes, while 0 (also produced by a non-numeric field) or 5 throws the mismatch
		/// exception.
		/// </summary>
		private const uint MIN_SUPPORTED_VERSION = 1;
		private const uint MAX_SUPPORTED_VERSION = 4;

		/// <summary>
		/// Calls Open until it succeeds, making maxNumberOfTries + 1 attempts in all. With the
		/// default 4 the counter goes 4, 3, 2, 1, 0, and the fifth failure rethrows. A port that
		/// never opens costs about five seconds by default, and about 91 with the 90 that UseMBL
		/// passes when it reopens the port.
		/// </summary>
		private void OpenSerialWithRetries(SerialPort serialPort, int maxNumberOfTries = 4)
		{
			int numberOfTries = maxNumberOfTries;
			while (true)
			{
				try
				{
					serialPort.Open();
				}
				catch
				{
					// The one-second wait comes before the counter check, so the final failure
					// also waits before rethrowing.
					Thread.Sleep(1000);
					// The bare throw keeps the exception from Open with its stack; the callers
					// wrap its message in their own.
					if (numberOfTries == 0) throw;
					numberOfTries--;
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// The name of the operation
		/// </summary>
		public override string Name
		{
			get
			{
				return "Step operation";
			}
		}

		/// <summary>
		/// To pass the message box out of the form's bounds
		/// </summary>
		public Rectangle? ParentFormRectangle { get; set; }

		/// <summary>
		/// Name of the EmptyOperation that most routines raise when they ran nothing, so listeners
		/// still see one entry for the step.
		/// </summary>
		private string SKIPPED_TEXT = "NOP";

		private string description;

		/// <summary>
		/// Step operation decsription
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		private string instructions;

		/// <summary>
		/// Step operation instructions
		/// </summary>
		public string Instructions
		{
			get { return instructions; }
			set { instructions = value; }
		}

		/// <summary>
		/// Decides which routine Execute runs. It also gives that routine the port name, rates,
		/// reset settings, initialization flag, destination distance and communication paths.
		/// FromXml replaces it as a whole.
		/// </summary>
		private ProtocolSettings protocolSettings;

		/// <summary>
		/// Protocol settings for the operation
		/// </summary>
		public ProtocolSettings ProtocolSettings { get { return protocolSettings; } }

		/// <summary>
		/// Candidate targets in XML order. GetTheCorrectTargetSettings returns the first whose
		/// condition holds, so the order decides between overlapping conditions. It stays null
		/// after Initialize until FromXml sets it.
		/// </summary>
		private TargetSettings[] targetsSettings;

		/// <summary>
		/// Array of target settings for the operation
		/// </summary>
		public TargetSettings[] TargetsSettings { get { return targetsSettings; } }

		/// <summary>
		/// The ShouldExecute flags here decide which sub-operations run. Each routine checks only
		/// the flags it knows, in its own fixed order, and ignores the others.
		/// </summary>
		private OperationsSettings operationsSettings;

		/// <summary>
		/// Different operations settings for the operation so that we know what 
		/// to do during execution
		/// </summary>
		public OperationsSettings OperationsSettings { get { return operationsSettings; } }

		/// <summary>
		/// Constructor with no default parameters
		/// </summary>
		public StepOperation()
		{
			// Gives a new instance empty texts and non-null protocol and operation settings;
			// FromXml overwrites them all afterwards.
			Initialize();
		}

		/// <summary>
		/// This is called by the event handler before calling begin flash operation
		/// </summary>
		protected virtual void OnOperationBeginning(OperationBeginningEventArgs e)
		{
			// The handler is read under syncLocker and raised after the lock is left.
			EventMethods.FireEventSyncronized(this, operationBeginning, e, syncLocker);
		}

		/// <summary>
		/// Event handling support
		/// All these methods need to be called inside the thread to be protected
		/// </summary>
		private event EventHandler<OperationBeginningEventArgs> operationBeginning;

		/// <summary>
		/// Raised when a sub-operation of this step is about to begin
		/// </summary>
		public event EventHandler<OperationBeginningEventArgs> OperationBeginning
		{
			// Add and remove take syncLocker, the same lock OnOperationBeginning uses to read the
			// handler, so subscribing from another thread does not race a raise.
			add { lock (syncLocker) { operationBeginning += value; } }
			remove { lock (syncLocker) { operationBeginning -= value; } }
		}

		/// <summary>
		/// Splits the semicolon-separated version reply and fills each out value by field position.
		/// Field 0 is the protocol version and must be in range, or the method throws. Field 1 is
		/// the hardware version, field 2 the WBM flag, and the CPUID: and HASH: fields at positions
		/// 5 and 6 are read only for protocol 4 or newer. Example: 4;2;WBM:1;a;b;CPUID:X1;HASH:9f3c
		/// gives protocol 4, hardware 2, wbm 1, cpuid X1 and hash 9f3c.
		/// </summary>
		private void GetVersions(string versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash)
		{
			string[] versionArr = versions.Split(';');

			// A non-numeric or empty first field becomes 0, which is below MIN_SUPPORTED_VERSION.
			// Such a reply therefore ends in the mismatch exception rather than in a parse error.
			if (!uint.TryParse(versionArr[0], out uint pVersion)) protocolVersion = 0;
			else protocolVersion = pVersion;
			if (protocolVersion < MIN_SUPPORTED_VERSION || protocolVersion > MAX_SUPPORTED_VERSION)
			{
				logger.Info("Protocol version check failed.");
				throw new Exception("FlashMe bootloader and software version mismatch.");
			}
			logger.Info("Protocol version check succsess.");

			hardwareVersion = null;
			// A missing or non-numeric second field leaves the hardware version null, which
			// GET_HW_VERSION later reports as -1.
			if (versionArr.Length > 1 && uint.TryParse(versionArr[1], out uint hwVersion)) 
				hardwareVersion = hwVersion;
			wbmPresence = 0;
			// Only the exact text WBM:1 counts; any other third field, or none at all, gives 0.
			if (versionArr.Length > 2 && versionArr[2] == "WBM:1") wbmPresence = 1;

			// Default CPU id, kept when the reply is older than protocol 4 or lacks the field.
			// Substring(6) drops the six characters of the CPUID: prefix.
			cpuid = "LPC43xx";
			if (protocolVersion >= 4 &&
				versionArr.Length > 5 && versionArr[5].StartsWith("CPUID:")) cpuid = versionArr[5].Substring(6);

			// Stays empty when absent; Substring(5) strips the five-character HASH: prefix.
			gitHash = "";
			if (protocolVersion >= 4 &&
				versionArr.Length > 6 && versionArr[6].StartsWith("HASH:")) gitHash = versionArr[6].Substring(5);
		}

		/// <summary>
		/// Chooses the target by running each SelectCondition through the condition language with
		/// the device facts bound as symbols. It returns the first target whose condition evaluates
		/// true, or null if none does. Routines that cannot query the device pass null and empty
		/// values. In their conditions GET_HW_VERSION yields -1, GET_PROTOCOL_VERSION 0 and the
		/// string symbols empty text, so only the hex-file symbols differ between targets.
		/// </summary>
		private TargetSettings GetTheCorrectTargetSettings(TargetSettings[] targetsSettings, uint? hardwareVersion, 
			string cpuId, uint? protocolVersion, string instrumentId, string gitHash)
		{
			SEnvironment env = new SEnvironment();

			env.Associate(SGetHWVersion.Symbol, 
				new SGetHWVersion(hardwareVersion));
			env.Associate(SGetCPUId.Symbol,
				new SGetCPUId(cpuId));
			env.Associate(SGetProtocolVersion.Symbol,
				new SGetProtocolVersion(protocolVersion));
			env.Associate(SGetInstrumentId.Symbol,
				new SGetInstrumentId(instrumentId));
			env.Associate(SGetGitHash.Symbol,
				new SGetGitHash(gitHash));

			// The first true condition wins, so a broad condition early in the array hides every
			// later target.
			foreach (TargetSettings t in targetsSettings)
			{
				// The per-target symbols are bound again for each candidate. The hash is first set
				// to empty text and then replaced only when this target has a memory map, so a
				// target without one does not see the previous target's hash.
				env.Associate(SGetHexGitHash.Symbol,
					new SGetHexGitHash(""));
				if (t.MemoryMapSettings.MemoryMap != null)
				{
					env.Associate(SGetHexGitHash.Symbol,
						new SGetHexGitHash(t.MemoryMapSettings.MemoryMap.GetGitHash()));
				}
				env.Associate(SHexFileOK.Symbol, new SHexFileOK(t.MemoryMapSettings.MemoryMap != null));
				// Evaluate gets null arguments and its result is turned into a bool. Nothing here
				// catches errors from Parse or Evaluate, so they reach the calling routine, which
				// wraps them.
				if (SExpressionParser.Parse(t.SelectCondition, env).Evaluate(null).ToBool()) return t;
			}
			return null;
		}

		/// <summary>
		/// Binds GET_HW_VERSION to a number: the hardware version, or -1 when it is unknown, so a
		/// condition can test for a missing value without null. ToBool is true and ToText and
		/// CodeRepresentation return the symbol name, as in the other symbol classes below.
		/// </summary>
		private class SGetHWVersion : ISObject
		{
			private uint? hwVersion;

			public static string Symbol
			{
				get { return "GET_HW_VERSION"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				if (hwVersion == null) return new SNumber(-1);
				return new SNumber((double)hwVersion);
			}

			public SGetHWVersion(uint? hwVersion)
			{
				this.hwVersion = hwVersion;
			}

		}

		/// <summary>
		/// Binds GET_CPU_ID to the CPU id text from GetVersions, or to empty text when the routine
		/// had no device reply.
		/// </summary>
		private class SGetCPUId : ISObject
		{
			private string cpuId;


			public static string Symbol
			{
				get { return "GET_CPU_ID"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				return new SString(cpuId);
			}

			public SGetCPUId(string cpuId)
			{
				this.cpuId = cpuId;
			}

		}

		/// <summary>
		/// Binds GET_ID to the CheckId reply of the last MBL node in a chain; routines without a
		/// chain pass empty text.
		/// </summary>
		private class SGetInstrumentId : ISObject
		{
			private string instrumentId;


			public static string Symbol
			{
				get { return "GET_ID"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				return new SString(instrumentId);
			}

			public SGetInstrumentId(string instrumentId)
			{
				this.instrumentId = instrumentId;
			}

		}

		/// <summary>
		/// Binds GET_GIT_HASH to the hash the device reports for protocol 4 or newer, and to empty
		/// text otherwise. A condition can then compare it with GET_HEX_GIT_HASH.
		/// </summary>
		private class SGetGitHash : ISObject
		{
			private string gitHash;


			public static string Symbol
			{
				get { return "GET_GIT_HASH"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				return new SString(gitHash);
			}

			public SGetGitHash(string gitHash)
			{
				this.gitHash = gitHash;
			}

		}
		
		/// <summary>
		/// Binds GET_HEX_GIT_HASH to what the candidate target's memory map returns from
		/// GetGitHash, or to empty text when that target has no memory map.
		/// </summary>
		private class SGetHexGitHash : ISObject
		{
			private string hexGitHash;

			public static string Symbol
			{
				get { return "GET_HEX_GIT_HASH"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				return new SString(hexGitHash);
			}

			public SGetHexGitHash(string gitHash)
			{
				this.hexGitHash = gitHash;
			}

		}

		/// <summary>
		/// Binds GET_PROTOCOL_VERSION to a number. A null version becomes 0 here, whereas a null
		/// hardware version becomes -1.
		/// </summary>
		private class SGetProtocolVersion : ISObject
		{
			private uint? protocolVersion;


			public static string Symbol
			{
				get { return "GET_PROTOCOL_VERSION"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				if (protocolVersion == null) return new SNumber(0);
				return new SNumber((double)protocolVersion);
			}

			public SGetProtocolVersion(uint? protocolVersion)
			{
				this.protocolVersion = protocolVersion;
			}

		}

		/// <summary>
		/// Binds HEX_FILE_EXISTS to whether the target's memory map is loaded. Evaluate yields the
		/// strings True and False rather than a number, so conditions see text.
		/// </summary>
		private class SHexFileOK : ISObject
		{
			private bool hexFileOK;

			public static string Symbol
			{
				get { return "HEX_FILE_EXISTS"; }
			}

			public bool ToBool()
			{
				return true;
			}

			public string ToText()
			{
				return Symbol;
			}

			public string CodeRepresentation
			{
				get { return Symbol; }
			}

			public ISObject Evaluate(IEnumerable<ISObject> arguments)
			{
				if (hexFileOK == true) return new SString("True");
				return new SString("False");
			}

			public SHexFileOK(bool hexFileOK)
			{
				this.hexFileOK = hexFileOK;
			}

		}

		/// <summary>
		/// Flashes a target directly on a host serial port: optional reset, ISP handshake unless
		/// AlreadyInitialized, target choice, then erase, program flash, program RAM and execute as
		/// enabled. It returns false for a Port_ name, a failed step or a requested stop. Once the
		/// port is open, the finally block closes it on every exit, including the early false
		/// returns.
		/// </summary>
		private bool UseLpc2xxxIsp(out bool allOperationsWereSkipped)
		{
			allOperationsWereSkipped = true;

			logger.Info("Starting Lpc2xxxIsp protocol.");

			// Names starting with Port_ are not treated as serial ports here, so the method
			// returns false before creating a SerialPort and Execute fails the step.
			if (protocolSettings.ComPortName.StartsWith("Port_"))
			{
				logger.Info("Not serial port.");
				return false;
			}
			
			SerialPort serialPort = new SerialPort(protocolSettings.ComPortName, 
				protocolSettings.BaudRate, Parity.None, 8, StopBits.One);

			// Uses line-based ASCII I/O with XON/XOFF flow control and 5 s timeouts; the baud rate
			// is set later for each phase.
			serialPort.NewLine = "\r\n";
			serialPort.Encoding = Encoding.ASCII;
			serialPort.ReadTimeout = 5000;
			serialPort.WriteTimeout = 5000;
			serialPort.Handshake = Handshake.XOnXOff;
			serialPort.WriteBufferSize = 8192;

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				// The reset runs at ResetDevice.BaudRate in its own open-and-close cycle, and the
				// port is then reopened at the flashing rate.
				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Hardware)
					{
						// A hardware reset pulses the modem lines: RTS and DTR are raised, DTR
						// drops after 60 ms and RTS 100 ms later. Otherwise the configured command
						// is sent as one line.
						serialPort.RtsEnable = true;
						serialPort.DtrEnable = true;
						Thread.Sleep(60);
						serialPort.DtrEnable = false;
						Thread.Sleep(100);
						serialPort.RtsEnable = false;
					}
					else serialPort.WriteLine(protocolSettings.ResetDevice.Command);

					serialPort.Close();

					// Waits three seconds after closing so the device can restart before the port
					// is reopened.
					Thread.Sleep(3000);

					logger.Info("Reset done.");
				}

				serialPort.BaudRate = protocolSettings.BaudRate;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();
				// RTS stays raised for the rest of the session.
				serialPort.RtsEnable = true;
			}
			catch (System.Exception e)
			{
				string errorMessage = "Error opening serial port " + serialPort.PortName + 
					" or resetting the device. Reason: " + e.Message;

				logger.Info(errorMessage);
				// The port is closed here because the finally block belongs to the later try and
				// does not cover this one.
				serialPort.Close();
				throw new Exception(errorMessage);
			}

			logger.Info("Serial port " + serialPort.PortName + " opened.");

			// The ISP object reads and writes through the open port via SerialIspConnection, but
			// this method still owns the port and closes it.
			Lpc2xxxIsp lpc2xxxIsp = new Lpc2xxxIsp(new SerialIspConnection(serialPort));

			Thread.Sleep(1000);

			try
			{
				// With AlreadyInitialized set, the whole handshake is skipped and commands go
				// straight to the target at the host's current rate.
				if (!protocolSettings.AlreadyInitialized)
				{
					logger.Info("Trying to sychronize with the target.");
					// The handshake steps must all succeed in this order: sync, crystal frequency,
					// echo off, CPU id, unlock, rate. Any false result returns false, and the
					// finally block closes the port.
					if (!lpc2xxxIsp.Synchronize())
					{
						logger.Info("Could not synchronize with the target.");
						return false;
					}

					logger.Info("Trying to set crystal frequency.");
					// No target has been chosen yet, so the crystal frequency comes from the first
					// TargetSettings entry. An empty array makes this index throw, and the catch
					// reports it as an ISP failure.
					if (!lpc2xxxIsp.SetCrystalFrequency(targetsSettings[0].CrystalFrequency))
					{
						logger.Info("Could not set the frequeny: {0}", targetsSettings[0].CrystalFrequency);
						return false;
					}

					logger.Info("Trying to set echo.");
					if (!lpc2xxxIsp.TurnEcho(Lpc2xxxIsp.EchoModes.OFF))
					{
						logger.Info("Could not turn off echo.");
						return false;
					}

					logger.Info("Trying to get CPU id.");
					// An empty reply counts as failure. The id is only logged and is not passed on
					// to target selection.
					string cpuid = lpc2xxxIsp.GetCpuId();
					logger.Info("CPU ID: " + cpuid);
					if (cpuid == "")
					{
						logger.Info("Could not get CPU id.");
						return false;
					}

					logger.Info("Trying to unlock.");
					if (!lpc2xxxIsp.Unlock())
					{
						logger.Info("Could not unlock the target.");
						return false;
					}

					logger.Info("Trying to set target baudrate.");
					// After the target accepts the new rate, the host port is given the same rate
					// and both buffers are cleared, so bytes from before the change do not mix
					// into the next reply.
					if (!lpc2xxxIsp.SetBaudRate(protocolSettings.BaudRate))
					{
						logger.Info("Could not set the baudrate: {0}", protocolSettings.BaudRate);
						return false;
					}
					serialPort.BaudRate = protocolSettings.BaudRate;
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();
				}

				// Stop requests are polled between phases; a stop returns false and the port still
				// closes in finally.
				if (CheckForStop()) return false;

				// No device facts are known on this path, so selection rests on the hex-file
				// symbols and on the null and empty placeholders.
				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

				// With no matching target nothing runs. The skipped path below then raises the
				// empty operation, and the method still returns true.
				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					// Each sub-operation runs only when enabled and when the target has a memory
					// map. OnOperationBeginning hands listeners the operation object before it
					// starts. A false result ends the method and skips all remaining steps.
					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute && 
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspEraseFlashOperation eraseOperation =
						new Lpc2xxxIspEraseFlashOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						// Cleared only after a sub-operation succeeds, so one successful step is
						// enough to mark the step as not skipped.
						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute && 
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspProgramFlashOperation programOperation =
						new Lpc2xxxIspProgramFlashOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspProgramRamOperation programRamOperation =
						new Lpc2xxxIspProgramRamOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					// Execute needs no memory map, only an address and an execution mode.
					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Lpc2xxxIspExecuteOperation executeOperation =
						new Lpc2xxxIspExecuteOperation(lpc2xxxIsp,
							operationsSettings.ExecuteOperationSettings.Address,
							operationsSettings.ExecuteOperationSettings.ExecutionMode);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				// If nothing ran, an EmptyOperation named by SKIPPED_TEXT is announced and
				// executed so the step still shows one entry. Execute then calls Skipped because
				// of the out flag.
				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				// Any exception after the port opened is rethrown with only its message under an
				// ISP prefix. This includes exceptions from target selection and from
				// sub-operations.
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{ 
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Runs the same ISP sequence through a chain of MBL nodes on the host port.
		/// DestinationDistance counts hops to the target, and the target is not an MBL here, so the
		/// chain has DestinationDistance - 1 nodes. A distance of 3 builds nodes 1 and 2, and node
		/// 2, the last, forwards ISP traffic once it is in line mode. The chain comes up at
		/// DEFAULT_BAUD_RATE, is raised to the protocol rate, and is lowered again at the end.
		/// </summary>
		private bool UseLpc2xxxIspWithMBL(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting Lpc2xxxIspWithMBL protocol.");

			allOperationsWereSkipped = true;

			SerialPort serialPort = new SerialPort();
			FlashNet flashNet = null;

			// This value is also the array length, so mbls[destinationDistance - 1] is the last
			// node.
			int destinationDistance = protocolSettings.DestinationDistance - 1;
			MBL[] mbls = new MBL[destinationDistance];

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				// The reset uses its own port settings and rate. Only a software reset sends
				// anything; the port is then closed and the routine waits twelve seconds.
				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.PortName = protocolSettings.ComPortName;
					serialPort.Parity = Parity.None;
					serialPort.StopBits = StopBits.One;
					serialPort.NewLine = "\r\n";
					serialPort.Encoding = Encoding.ASCII;
					serialPort.ReadTimeout = 5000;
					serialPort.WriteTimeout = 5000;
					serialPort.Handshake = Handshake.XOnXOff;
					serialPort.WriteBufferSize = 8192;


					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Software)
					{
						serialPort.WriteLine(protocolSettings.ResetDevice.Command);
					}

					serialPort.Close();

					// Twelve seconds pass before the chain is reopened, four times the wait of the
					// direct routines.
					Thread.Sleep(12000);

					logger.Info("Reset done.");
				}

				// The port is reopened at DEFAULT_BAUD_RATE with 90 s timeouts, the rate the
				// restore loops at the end leave the nodes on.
				serialPort.PortName = protocolSettings.ComPortName;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.Encoding = Encoding.ASCII;
				serialPort.ReadTimeout = 90000;
				serialPort.WriteTimeout = 90000;
				serialPort.WriteBufferSize = 8192;
				serialPort.BaudRate = DEFAULT_BAUD_RATE;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				// All nodes share one FlashNet; the MBL objects differ only by their addresses,
				// which run from 1 to the node count.
				flashNet = new FlashNet(serialPort);

				for (int i = 0; i < mbls.Length; i++)
				{
					mbls[i] = new MBL(flashNet, (byte)(i + 1));
				}

				Thread.Sleep(1000);

				for (int i = 0; i < mbls.Length; i++)
				{
					// Nodes beyond the end of CommunicationPaths get path 1. With paths {2} and
					// two nodes, node 1 gets 2 and node 2 gets 1.
					int communicationPath = 1;
					if (i < protocolSettings.CommunicationPaths.Length)
						communicationPath = protocolSettings.CommunicationPaths[i];

					logger.Info("Trying to set communcation path: " + communicationPath.ToString() +
						" to mbl: " + i.ToString() + ".");
					if (!mbls[i].SetCommunicationPath(communicationPath))
					{
						throw new Exception("Problem with setting communication path!");
					}
				}

				// Rates are raised from the last node to the first, COM2 before COM1 on each node.
				// The host stays at DEFAULT_BAUD_RATE until after this loop, so each command
				// passes through nearer nodes that still run at the old rate until their own turn.
				for (int i = mbls.Length - 1; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
					
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}

				Thread.Sleep(1000);

				// The host switches only now. The buffers are cleared twice with a 200 ms pause so
				// bytes sent during the change are dropped.
				serialPort.BaudRate = protocolSettings.BaudRate;
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				Thread.Sleep(200);

				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				logger.Info("Checking for versions.");

				// The version query goes to the last node twice, and only the second reply is
				// kept; CheckId is asked of the same node.
				string versions = mbls[destinationDistance - 1].CheckVersion();
				versions = mbls[destinationDistance - 1].CheckVersion();
				string hwid = mbls[destinationDistance - 1].CheckId();

				logger.Info("Versions: " + versions + ".");

				// Throws on an unsupported protocol version, which the catch below reports as an
				// ISP failure.
				GetVersions(versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash);

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, hardwareVersion, cpuid, protocolVersion, hwid, gitHash);

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					// Every node gets the chosen target's crystal frequency before anything is
					// sent to the target itself.
					for (int i = 0; i < mbls.Length; i++)
					{
						logger.Info("Trying to set crystal frequency.");
						if (!mbls[i].SetIapClock(correctTarget.CrystalFrequency))
						{
							throw new Exception("Problem with setting crystal frequency!");
						}
					}

					// When ShouldCheckId is set, the CheckId reply must equal the configured id
					// exactly. Otherwise the step throws before anything is written.
					if (correctTarget.IdentitySettings.ShouldCheckId)
					{
						logger.Info("Checking for target id.");
						string targetHardwareId = hwid;

						logger.Info("Id: " + targetHardwareId + ".");
						if (targetHardwareId != correctTarget.IdentitySettings.Id)
						{
							logger.Info("Target id check failed.");
							throw new Exception("Hardware and firmware mismatch.");
						}
						logger.Info("Target id check succsess.");
					}

					logger.Info("Trying to set communcation mode.");

					// Line mode on the last node and boot mode for the next device must come
					// before the ISP object sends anything through MblIspConnection. A false reply
					// here returns false before the packet-mode and rate restore at the end; only
					// the port close in finally runs.
					if (!mbls[destinationDistance - 1].SetCommunicationMode(
						MBL.CommunicationMode.Line))
					{
						return false;
					}

					logger.Info("Trying to put next device in boot mode.");
					if (!mbls[destinationDistance - 1].PutNextDeviceInBootMode())
					{
						return false;
					}

					if (CheckForStop()) return false;

					Thread.Sleep(1000);

					Lpc2xxxIsp lpc2xxxIsp =
					new Lpc2xxxIsp(new MblIspConnection(mbls[destinationDistance - 1]));

					// Unlike the direct path, the crystal frequency comes from the chosen target,
					// and no CPU id is queried.
					if (!protocolSettings.AlreadyInitialized)
					{

						logger.Info("Trying to sychronize with the target.");
						if (!lpc2xxxIsp.Synchronize())
						{
							logger.Info("Could not synchronize with the target.");
							return false;
						}

						logger.Info("Trying to set crystal frequency.");
						if (!lpc2xxxIsp.SetCrystalFrequency(correctTarget.CrystalFrequency))
						{
							logger.Info("Could not set the frequeny: {0}", correctTarget.CrystalFrequency);
							return false;
						}

						logger.Info("Trying to set echo.");
						if (!lpc2xxxIsp.TurnEcho(Lpc2xxxIsp.EchoModes.OFF))
						{
							logger.Info("Could not turn off echo.");
							return false;
						}

						logger.Info("Trying to unlock.");
						if (!lpc2xxxIsp.Unlock())
						{
							logger.Info("Could not unlock the target.");
							return false;
						}

						logger.Info("Trying to set target baudrate.");
						if (!lpc2xxxIsp.SetBaudRate(protocolSettings.BaudRate))
						{
							logger.Info("Could not set the baudrate: {0}", protocolSettings.BaudRate);
							return false;
						}
						// After the target changes rate, the host port gets the protocol rate
						// again and both buffers are cleared.
						serialPort.BaudRate = protocolSettings.BaudRate;
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();
					}

					if (CheckForStop()) return false;

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspEraseFlashOperation eraseOperation =
						new Lpc2xxxIspEraseFlashOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspProgramFlashOperation programOperation =
						new Lpc2xxxIspProgramFlashOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxIspProgramRamOperation programRamOperation =
						new Lpc2xxxIspProgramRamOperation(lpc2xxxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Lpc2xxxIspExecuteOperation executeOperation =
						new Lpc2xxxIspExecuteOperation(lpc2xxxIsp,
							operationsSettings.ExecuteOperationSettings.Address,
							operationsSettings.ExecuteOperationSettings.ExecutionMode);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}

				// Packet mode goes back to the last node, then the chain is lowered to
				// DEFAULT_BAUD_RATE from the last node to the first. The host port stays at the
				// protocol rate until finally closes it.
				logger.Info("Trying to set communcation mode.");

				if (!mbls[destinationDistance - 1].SetCommunicationMode(
					MBL.CommunicationMode.Packet))
				{
					// Failing to return to packet mode throws, so the step is reported as failed
					// even after its sub-operations succeeded.
					throw new Exception("Problem with setting communication mode!");
				}

				for (int i = mbls.Length - 1; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Direct serial ISP for the Lpc43xx family. It follows UseLpc2xxxIsp step for step, except
		/// that the target gets no crystal frequency and synchronization runs with a short read
		/// timeout.
		/// </summary>
		private bool UseLpc43xxIsp(out bool allOperationsWereSkipped)
		{
			allOperationsWereSkipped = true;

			logger.Info("Starting Lpc43xxIsp protocol.");

			if (protocolSettings.ComPortName.StartsWith("Port_"))
			{
				logger.Info("Not serial port.");
				return false;
			}

			SerialPort serialPort = new SerialPort();
			serialPort.PortName = protocolSettings.ComPortName;
			serialPort.Parity = Parity.None;
			serialPort.StopBits = StopBits.One;
			serialPort.NewLine = "\r\n";
			serialPort.Encoding = Encoding.ASCII;
			serialPort.ReadTimeout = 5000;
			serialPort.WriteTimeout = 5000;
			serialPort.Handshake = Handshake.XOnXOff;
			serialPort.WriteBufferSize = 8192;

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Hardware)
					{
						serialPort.RtsEnable = true;
						serialPort.DtrEnable = true;
						Thread.Sleep(60);
						serialPort.DtrEnable = false;
						Thread.Sleep(100);
						serialPort.RtsEnable = false;
					}
					else serialPort.WriteLine(protocolSettings.ResetDevice.Command);

					serialPort.Close();

					Thread.Sleep(3000);

					logger.Info("Reset done.");
				}

				serialPort.BaudRate = protocolSettings.BaudRate;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();
				serialPort.RtsEnable = true;
			}
			catch (System.Exception e)
			{
				string errorMessage = "Error opening serial port " + serialPort.PortName +
					" or resetting the device. Reason: " + e.Message;

				logger.Info(errorMessage);
				serialPort.Close();
				throw new Exception(errorMessage);
			}

			logger.Info("Serial port " + serialPort.PortName + " opened.");

			Lpc43xxIsp lpc43xxIsp = new Lpc43xxIsp(new SerialIspConnection(serialPort));


			Thread.Sleep(1000);

			try
			{
				if (!protocolSettings.AlreadyInitialized)
				{
					int readTimeout = serialPort.ReadTimeout;
					// Read time out has to be reduced so that trying to
					// check if already there is no stumble.
					serialPort.ReadTimeout = 100;

					logger.Info("Trying to sychronize with the target.");
					// A failed sync returns false with the 100 ms timeout still set; the port is
					// closed in finally either way.
					if (!lpc43xxIsp.Synchronize())
					{
						logger.Info("Could not synchronize with the target.");
						return false;
					}

					// Restore the time out after sync.
					serialPort.ReadTimeout = readTimeout;

					logger.Info("Trying to set echo.");
					// Echo control uses the Lpc2xxxIsp.EchoModes values.
					if (!lpc43xxIsp.TurnEcho(Lpc2xxxIsp.EchoModes.OFF))
					{
						logger.Info("Could not turn off echo.");
						return false;
					}

					logger.Info("Trying to get CPU id.");
					string cpuid = lpc43xxIsp.GetCpuId();
					logger.Info("CPU ID: " + cpuid);
					if (cpuid == "")
					{
						logger.Info("Could not get CPU id.");
						return false;
					}

					logger.Info("Trying to unlock.");
					if (!lpc43xxIsp.Unlock())
					{
						logger.Info("Could not unlock the target.");
						return false;
					}

					logger.Info("Trying to set target baudrate.");
					if (!lpc43xxIsp.SetBaudRate(protocolSettings.BaudRate))
					{
						logger.Info("Could not set the baudrate: {0}", protocolSettings.BaudRate);
						return false;
					}
					serialPort.BaudRate = protocolSettings.BaudRate;
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();
				}

				if (CheckForStop()) return false;

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspEraseFlashOperation eraseOperation =
						new Lpc43xxIspEraseFlashOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute
						&& correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspProgramFlashOperation programOperation =
							new Lpc43xxIspProgramFlashOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspProgramRamOperation programRamOperation =
							new Lpc43xxIspProgramRamOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Lpc43xxIspExecuteOperation executeOperation =
							new Lpc43xxIspExecuteOperation(lpc43xxIsp,
							operationsSettings.ExecuteOperationSettings.Address,
							operationsSettings.ExecuteOperationSettings.ExecutionMode);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// MBL chain variant for Lpc43xx, built like UseLpc2xxxIspWithMBL with DestinationDistance
		/// - 1 nodes. The nodes still get SetIapClock, but the target handshake has no
		/// crystal-frequency step, and the routine waits one extra second after creating the ISP
		/// object.
		/// </summary>
		private bool UseLpc43xxIspWithMBL(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting Lpc43xxIspWithMBL protocol.");

			allOperationsWereSkipped = true;

			SerialPort serialPort = new SerialPort();
			FlashNet flashNet = null;

			int destinationDistance = protocolSettings.DestinationDistance - 1;
			MBL[] mbls = new MBL[destinationDistance];

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.PortName = protocolSettings.ComPortName;
					serialPort.Parity = Parity.None;
					serialPort.StopBits = StopBits.One;
					serialPort.NewLine = "\r\n";
					serialPort.Encoding = Encoding.ASCII;
					serialPort.ReadTimeout = 5000;
					serialPort.WriteTimeout = 5000;
					serialPort.Handshake = Handshake.XOnXOff;
					serialPort.WriteBufferSize = 8192;
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Software)
					{
						serialPort.WriteLine(protocolSettings.ResetDevice.Command);
					}

					serialPort.Close();

					Thread.Sleep(12000);

					logger.Info("Reset done.");
				}

				serialPort.PortName = protocolSettings.ComPortName;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.Encoding = Encoding.ASCII;
				serialPort.ReadTimeout = 90000;
				serialPort.WriteTimeout = 90000;
				serialPort.WriteBufferSize = 8192;
				serialPort.BaudRate = DEFAULT_BAUD_RATE;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");


				flashNet = new FlashNet(serialPort);

				for (int i = 0; i < mbls.Length; i++)
				{
					mbls[i] = new MBL(flashNet, (byte)(i + 1));
				}

				Thread.Sleep(1000);

				for (int i = 0; i < mbls.Length; i++)
				{
					int communicationPath = 1;
					if (i < protocolSettings.CommunicationPaths.Length)
						communicationPath = protocolSettings.CommunicationPaths[i];

					logger.Info("Trying to set communcation path: " + communicationPath.ToString() +
						" to mbl: " + i.ToString() + ".");
					if (!mbls[i].SetCommunicationPath(communicationPath))
					{
						throw new Exception("Problem with setting communication path!");
					}
				}

				for (int i = mbls.Length - 1; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}

				Thread.Sleep(1000);

				serialPort.BaudRate = protocolSettings.BaudRate;
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				Thread.Sleep(200);

				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				logger.Info("Checking for version.");

				string versions = mbls[destinationDistance - 1].CheckVersion();
				versions = mbls[destinationDistance - 1].CheckVersion();
				string hwid = mbls[destinationDistance - 1].CheckId();

				logger.Info("Versions: " + versions + ".");

				GetVersions(versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash);

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, hardwareVersion, cpuid, protocolVersion, hwid, gitHash);

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					for (int i = 0; i < mbls.Length; i++)
					{
						logger.Info("Trying to set crystal frequency.");
						if (!mbls[i].SetIapClock(correctTarget.CrystalFrequency))
						{
							throw new Exception("Problem with setting crystal frequency!");
						}
					}

					if (correctTarget.IdentitySettings.ShouldCheckId)
					{
						logger.Info("Checking for target id.");
						string targetHardwareId = hwid;

						logger.Info("Id: " + targetHardwareId + ".");
						if (targetHardwareId != correctTarget.IdentitySettings.Id)
						{
							logger.Info("Target id check failed.");
							throw new Exception("Hardware and firmware mismatch.");
						}
						logger.Info("Target id check succsess.");
					}

					logger.Info("Trying to set communcation mode.");

					if (!mbls[destinationDistance - 1].SetCommunicationMode(
						MBL.CommunicationMode.Line))
					{
						return false;
					}


					logger.Info("Trying to put next device in boot mode.");
					if (!mbls[destinationDistance - 1].PutNextDeviceInBootMode())
					{
						return false;
					}

					if (CheckForStop()) return false;

					Thread.Sleep(1000);

					Lpc43xxIsp lpc43xxIsp =
					new Lpc43xxIsp(new MblIspConnection(mbls[destinationDistance - 1]));

					// A second one-second pause, after the one before the ISP object was created.
					Thread.Sleep(1000);

					if (!protocolSettings.AlreadyInitialized)
					{
						logger.Info("Trying to sychronize with the target.");
						if (!lpc43xxIsp.Synchronize())
						{
							logger.Info("Could not synchronize with the target.");
							return false;
						}

						logger.Info("Trying to set echo.");
						if (!lpc43xxIsp.TurnEcho(Lpc2xxxIsp.EchoModes.OFF))
						{
							logger.Info("Could not turn off echo.");
							return false;
						}

						logger.Info("Trying to unlock.");
						if (!lpc43xxIsp.Unlock())
						{
							logger.Info("Could not unlock the target.");
							return false;
						}

						logger.Info("Trying to set target baudrate.");
						if (!lpc43xxIsp.SetBaudRate(protocolSettings.BaudRate))
						{
							logger.Info("Could not set the baudrate: {0}", protocolSettings.BaudRate);
							return false;
						}
						serialPort.BaudRate = protocolSettings.BaudRate;
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();
					}

					if (CheckForStop()) return false;

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspEraseFlashOperation eraseOperation =
						new Lpc43xxIspEraseFlashOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspProgramFlashOperation programOperation =
						new Lpc43xxIspProgramFlashOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc43xxIspProgramRamOperation programRamOperation =
						new Lpc43xxIspProgramRamOperation(lpc43xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Lpc43xxIspExecuteOperation executeOperation =
						new Lpc43xxIspExecuteOperation(lpc43xxIsp,
							operationsSettings.ExecuteOperationSettings.Address,
							operationsSettings.ExecuteOperationSettings.ExecutionMode);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}

				logger.Info("Trying to set communcation mode.");

				if (!mbls[destinationDistance - 1].SetCommunicationMode(
					MBL.CommunicationMode.Packet))
				{
					throw new Exception("Problem with setting communication mode!");
				}

				for (int i = mbls.Length - 1; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Here the target itself runs MBL, so all work goes through MBL commands. It offers the
		/// widest set of sub-operations, in this order: internal, external and SPIFI erase, then
		/// internal, external and SPIFI program. These are followed by ESP32 program, verify and
		/// reset when the protocol version is 1, then RAM, checksum, a dummy step, execute and
		/// reset.
		/// </summary>
		private bool UseMBL(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting MBL protocol.");

			allOperationsWereSkipped = true;

			SerialPort serialPort = new SerialPort();

			FlashNet flashNet = null;

			// Not reduced by one, unlike the ISP chain routines: the last node is the target, and
			// a distance of 1 is a single node at address 1.
			int destinationDistance = protocolSettings.DestinationDistance;
			MBL[] mbls = new MBL[destinationDistance];

			// Cleanup shared by the early false returns and the finally block: it closes the port
			// and drops the FlashNet and node references. On the early-return paths it therefore
			// runs twice.
			MethodInvoker caller = new MethodInvoker(delegate()
			{
				serialPort.Close();
				flashNet = null;
				mbls = null;
			});

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.PortName = protocolSettings.ComPortName;
					serialPort.Parity = Parity.None;
					serialPort.StopBits = StopBits.One;
					serialPort.NewLine = "\r\n";
					serialPort.Encoding = Encoding.ASCII;
					serialPort.ReadTimeout = 5000;
					serialPort.WriteTimeout = 5000;
					serialPort.Handshake = Handshake.XOnXOff;
					serialPort.WriteBufferSize = 8192;
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Software)
					{
						serialPort.WriteLine(protocolSettings.ResetDevice.Command);
					}

					serialPort.Close();

					Thread.Sleep(12000);

					logger.Info("Reset done.");
				}

				serialPort.PortName = protocolSettings.ComPortName;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.Encoding = Encoding.ASCII;
				serialPort.ReadTimeout = 90000;
				serialPort.WriteTimeout = 90000;
				serialPort.WriteBufferSize = 8192;
				serialPort.BaudRate = DEFAULT_BAUD_RATE;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				flashNet = new FlashNet(serialPort);

				for (int i = 0; i < mbls.Length; i++)
				{
					mbls[i] = new MBL(flashNet, (byte)(i + 1));
				}
				Thread.Sleep(1000);

				for (int i = 0; i < mbls.Length; i++)
				{
					int communicationPath = 1;
					if (i < protocolSettings.CommunicationPaths.Length)
						communicationPath = protocolSettings.CommunicationPaths[i];

					logger.Info("Trying to set communcation path: " + communicationPath.ToString() +
						" to mbl: " + i.ToString() + ".");
					if (!mbls[i].SetCommunicationPath(communicationPath))
					{
						throw new Exception("Problem with setting communication path!");
					}
				}

				for (int i = mbls.Length - 1; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}

				Thread.Sleep(1000);

				serialPort.BaudRate = protocolSettings.BaudRate;
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				Thread.Sleep(200);

				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Checking for versions.");

				string versions = mbls[destinationDistance - 1].CheckVersion();
				versions = mbls[destinationDistance - 1].CheckVersion();
				string hwid = mbls[destinationDistance - 1].CheckId();

				logger.Info("Versions: " + versions + ".");

				GetVersions(versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash);

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, hardwareVersion, cpuid, protocolVersion, hwid, gitHash);
				// Set once execute-without-return or the reset operation has already lowered the
				// rates, so the final restore loop is skipped.
				bool resetDone = false;

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					for (int i = 0; i < mbls.Length; i++)
					{
						logger.Info("Trying to iap clock: " + correctTarget.CrystalFrequency +
							" to mbl: " + i.ToString() + ".");
						if (!mbls[i].SetIapClock(correctTarget.CrystalFrequency))
						{
							throw new Exception("Problem with setting crystal frequency!");
						}
					}

					if (correctTarget.IdentitySettings.ShouldCheckId)
					{
						logger.Info("Checking for target id.");
						string targetHardwareId = hwid;

						logger.Info("Id: " + targetHardwareId + ".");
						if (targetHardwareId != correctTarget.IdentitySettings.Id)
						{
							logger.Info("Target id check failed.");
							throw new Exception("Hardware and firmware mismatch.");
						}
						logger.Info("Target id check succsess.");
					}

					// Each stop check runs the cleanup before returning false, and the finally
					// block then runs it again.
					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						// Every sub-operation in this routine talks to the last node, which is the
						// target.
						Lpc2xxxMblEraseFlashOperation eraseOperation =
						new Lpc2xxxMblEraseFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.EraseExternalFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblEraseExternalFlashOperation eraseOperation =
						new Lpc2xxxMblEraseExternalFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseExternalFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to external erase flash.");

						if (!eraseOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.EraseSpifiFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblEraseSpifiFlashOperation eraseOperation =
						new Lpc2xxxMblEraseSpifiFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseSpifiFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase spifi flash.");

						if (!eraseOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblProgramFlashOperation programOperation =
						new Lpc2xxxMblProgramFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap,
							correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.ProgramExternalFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblProgramExternalFlashOperation programOperation =
						new Lpc2xxxMblProgramExternalFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap,
							correctTarget.FlashDevice,
							operationsSettings.ProgramExternalFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program external flash.");

						if (!programOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.ProgramSpifiFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblProgramSpifiFlashOperation programOperation =
						new Lpc2xxxMblProgramSpifiFlashOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap,
							correctTarget.FlashDevice,
							operationsSettings.ProgramSpifiFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program spifi flash.");
						if (!programOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					// ESP32 steps run only for protocol version exactly 1; GetVersions has already
					// rejected versions outside 1 to 4.
					if (protocolVersion == 1 && operationsSettings.ProgramEsp32FlashOperationSettings.ShouldExecute)
					{
						Esp32ProgramFlashOperation programOperation =
							new Esp32ProgramFlashOperation(mbls[destinationDistance - 1],
								operationsSettings.ProgramEsp32FlashOperationSettings.ImageFilename,
								operationsSettings.ProgramEsp32FlashOperationSettings.Address,
								operationsSettings.ProgramEsp32FlashOperationSettings.BlockLength,
								operationsSettings.ProgramEsp32FlashOperationSettings.Baudrate);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program Esp32 flash.");
						if (!programOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (protocolVersion == 1 && operationsSettings.VerifyEsp32FlashOperationSettings.ShouldExecute)
					{
						Esp32VerifyFlashOperation verifyOperation =
							new Esp32VerifyFlashOperation(mbls[destinationDistance - 1]);
						OnOperationBeginning(new OperationBeginningEventArgs(verifyOperation));

						logger.Info("Trying to verify Esp32 flash.");
						if (!verifyOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (protocolVersion == 1 && operationsSettings.ResetEsp32OperationSettings.ShouldExecute)
					{
						Esp32ResetOperation resetOperation =
							new Esp32ResetOperation(mbls[destinationDistance - 1]);
						OnOperationBeginning(new OperationBeginningEventArgs(resetOperation));

						logger.Info("Trying to reset Esp32.");

						if (!resetOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblProgramRamOperation programRamOperation =
						new Lpc2xxxMblProgramRamOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.CheckSumOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblCheckSumOperation checkSumOperation =
						new Lpc2xxxMblCheckSumOperation(mbls[destinationDistance - 1],
							correctTarget.MemoryMapSettings.MemoryMap,
							correctTarget.FlashDevice,
							operationsSettings.CheckSumOperationSettings.Mode,
							operationsSettings.CheckSumOperationSettings.StartAddress,
							operationsSettings.CheckSumOperationSettings.EndAddress);
						OnOperationBeginning(new OperationBeginningEventArgs(checkSumOperation));

						logger.Info("Trying cheksum.");

						if (!checkSumOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					// The dummy step needs neither a memory map nor a node; only its name comes
					// from the settings.
					if (operationsSettings.DummyOperationSettings.ShouldExecute)
					{
						DummyOperation dummyOperation =
						new DummyOperation(operationsSettings.DummyOperationSettings.Name);
						OnOperationBeginning(new OperationBeginningEventArgs(dummyOperation));

						logger.Info("Dummy operation.");

						if (!dummyOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					// Unlike in the ISP routines, execute here also requires a memory map and
					// passes WillReturn on to the node.
					if (operationsSettings.ExecuteOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Lpc2xxxMblExecuteOperation executeOperation =
						new Lpc2xxxMblExecuteOperation(mbls[destinationDistance - 1],
							operationsSettings.ExecuteOperationSettings.Address,
							operationsSettings.ExecuteOperationSettings.ExecutionMode,
							operationsSettings.ExecuteOperationSettings.WillReturn);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						// When the program will not return, the port is read with a 2 s timeout
						// until ReadByte throws, so the loop ends at the first 2 s of silence or a
						// closed port. The nodes before the last are then lowered to
						// DEFAULT_BAUD_RATE, starting next to the target. The last node, now
						// running the program, is not addressed.
						if (operationsSettings.ExecuteOperationSettings.WillReturn == false)
						{
							try
							{
								serialPort.ReadTimeout = 2000;
								while (true) serialPort.ReadByte();
							}
							catch
							{
								logger.Info("Communication interrupted or timeouted.");
							}
							// send baudrate
							if (mbls.Length > 1)
								for (int i = mbls.Length - 2; i >= 0; i--)
								{
									logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
										" to mbl: " + i.ToString() + " on COM2.");
									if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
									{
										throw new Exception("Problem with setting baudrate!");
									}

									logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
										" to mbl: " + i.ToString() + " on COM1.");
									if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
									{
										throw new Exception("Problem with setting baudrate!");
									}
								}

							resetDone = true;
						}

						// DelayAfter is in milliseconds and is cast to int for Thread.Sleep; zero
						// skips the wait.
						if (operationsSettings.ExecuteOperationSettings.DelayAfter > 0)
						{
							System.Threading.Thread.Sleep((int)operationsSettings.ExecuteOperationSettings.DelayAfter);
						}

						// ReopenPort closes the host port and reopens it with its current
						// settings, allowing up to 91 attempts one second apart. A failure
						// replaces the original exception with Could not reopen.
						if (operationsSettings.ExecuteOperationSettings.ReopenPort)
						{
							logger.Info("Trying to reopen");
							try
							{
								serialPort.Close();
							}
							catch
							{
								//If port is already closed this will throw exception so ignore it.
							}
							System.Threading.Thread.Sleep(1000);
							try
							{
								OpenSerialWithRetries(serialPort, 90);
								logger.Info("Reopen successful!");
							}
							catch
							{
								throw new Exception("Could not reopen!");
							}
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop())
					{
						caller.Invoke();
						return false;
					}

					if (operationsSettings.ResetOperationSettings.ShouldExecute)
					{
						Lpc2xxxMblResetOperation resetOperation =
						new Lpc2xxxMblResetOperation(mbls[destinationDistance - 1]);
						OnOperationBeginning(new OperationBeginningEventArgs(resetOperation));

						// With more than one node, the node before the target closes its COM2
						// before the reset is sent.
						if (mbls.Length > 1)
							if (!mbls[destinationDistance - 2].ClosePort("COM2"))
							{
								throw new Exception("Problem with closing port!");
							}

						logger.Info("Trying to reset.");

						// A failed reset returns false through the cleanup. On success the nodes
						// before the target are lowered to DEFAULT_BAUD_RATE, starting next to the
						// target, and resetDone skips the final full restore.
						if (!resetOperation.Execute())
						{
							caller.Invoke();
							return false;
						}

						// send baudrate before reset
						if (mbls.Length > 1)
							for (int i = mbls.Length - 2; i >= 0; i--)
							{
								logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
									" to mbl: " + i.ToString() + " on COM2.");
								if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
								{
									throw new Exception("Problem with setting baudrate!");
								}

								logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
									" to mbl: " + i.ToString() + " on COM1.");
								if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
								{
									throw new Exception("Problem with setting baudrate!");
								}
							}

						allOperationsWereSkipped = false;
						resetDone = true;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}

				// Without an execute-without-return or a reset, every node including the target is
				// lowered to DEFAULT_BAUD_RATE, last to first.
				if (!resetDone)
				{
					for (int i = mbls.Length - 1; i >= 0; i--)
					{
						logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE + " on COM2.");
						if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
						{
							throw new Exception("Problem with setting baudrate!");
						}

						logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE + " on COM1.");
						if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
						{
							throw new Exception("Problem with setting baudrate!");
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// Only the original message is kept, under an MBL prefix.
				string errorMessage = "MBL operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				// Runs the cleanup on every exit, including exceptions and the normal true return.
				caller.Invoke();
			}


			return true;
		}

		/// <summary>
		/// Checksum-only protocol. Connection handling is inside PrinomexCheckSumProtocol, and
		/// Disconnect always runs.
		/// </summary>
		private bool UsePrinomexCheckSum(out bool allOperationsWereSkipped)
		{
			allOperationsWereSkipped = true;

			PrinomexCheckSumProtocol prinomexProtocol = new PrinomexCheckSumProtocol();

			try
			{
				// Connect gets the port name and rate directly, so no SerialPort is set up in this
				// method.
				prinomexProtocol.Connect(protocolSettings.ComPortName, protocolSettings.BaudRate);

				// Selection gets no device facts here, just as on the direct ISP paths.
				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					if (operationsSettings.PrinomexCheckSumOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						PrinomexCheckSumOperation checkSumOperation =
						new PrinomexCheckSumOperation(
							prinomexProtocol,
							correctTarget.MemoryMapSettings.MemoryMap,
							correctTarget.FlashDevice);
						OnOperationBeginning(new OperationBeginningEventArgs(checkSumOperation));

						if (!checkSumOperation.Execute())
						{
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				// Unlike the other routines, this one does not wrap the exception, so the caller
				// sees its original type and message.
				throw e;
			}
			finally
			{
				prinomexProtocol.Disconnect();
			}

			return true;
		}

		/// <summary>
		/// Uploads firmware to the clamps over a host serial port. It puts them in update mode,
		/// announces the image size and then programs flash if enabled. There is no reset phase,
		/// and the timeouts are 10 s.
		/// </summary>
		private bool UseBTClamps(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting BT clamps protocol.");

			allOperationsWereSkipped = true;

			if (protocolSettings.ComPortName.StartsWith("Port_"))
			{
				logger.Info("Not serial port.");
				return false;
			}

			SerialPort serialPort = new SerialPort();
			serialPort.PortName = protocolSettings.ComPortName;
			serialPort.Parity = Parity.None;
			serialPort.StopBits = StopBits.One;
			serialPort.Encoding = Encoding.ASCII;
			serialPort.ReadTimeout = 10000;
			serialPort.WriteTimeout = 10000;
			serialPort.Handshake = Handshake.XOnXOff;
			serialPort.WriteBufferSize = 8192;

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");


				serialPort.BaudRate = protocolSettings.BaudRate;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();
			}
			catch (System.Exception e)
			{
				string errorMessage = "Error opening serial port " + serialPort.PortName +
					". Reason: " + e.Message;

				logger.Info(errorMessage);
				serialPort.Close();
				throw new Exception(errorMessage);
			}

			logger.Info("Serial port " + serialPort.PortName + " opened.");

			// BTClamps drives the open port directly, with no ISP connection wrapper in between.
			BTClamps btClamps = new BTClamps(serialPort);

			Thread.Sleep(1000);

			try
			{
				logger.Info("Trying to put clamps in update mode.");
				if (!btClamps.PutInUpdateMode())
				{
					logger.Info("Could not put clamps in update mode.");
					return false;
				}

				if (CheckForStop()) return false;

				logger.Info("Sending firmware image size.");

				// Hardware version 1 is passed, so GET_HW_VERSION evaluates to 1 here while the
				// other device symbols are empty or 0.
				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, (uint)1, "", null, "", "");

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{

					// The size is the span from the first to the last memory-map address plus one:
					// a first address of 0x1000 and a last of 0x1FFF give 4096. An unconfirmed
					// size is only logged, and programming still goes ahead.
					if (correctTarget.MemoryMapSettings.MemoryMap != null &&
						!btClamps.SendFwImageBinarySize((int)(correctTarget.MemoryMapSettings.MemoryMap.Addresses.Last() -
						correctTarget.MemoryMapSettings.MemoryMap.Addresses.First()) + 1))
					{
						logger.Info("Image size was not confirmed.");
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						BTClampsProgramFlashOperation programOperation =
						new BTClampsProgramFlashOperation(btClamps,
							correctTarget.MemoryMapSettings.MemoryMap,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "Upload operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Direct serial ISP for the Stm32h7xx family, with even parity and no flow control.
		/// Initialization is a single Synchronize(true). The sub-operations run erase, program RAM,
		/// program flash and execute, so RAM comes before flash here, unlike in the LPC routines.
		/// </summary>
		private bool UseStm32h7xxIsp(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting Stm32h7xxIsp protocol.");

			allOperationsWereSkipped = true;

			if (protocolSettings.ComPortName.StartsWith("Port_"))
			{
				logger.Info("Not serial port.");
				return false;
			}

			SerialPort serialPort = new SerialPort();
			serialPort.PortName = protocolSettings.ComPortName;
			serialPort.Parity = Parity.Even;
			serialPort.StopBits = StopBits.One;
			serialPort.NewLine = "\r\n";
			serialPort.Encoding = Encoding.ASCII;
			serialPort.ReadTimeout = 5000;
			serialPort.WriteTimeout = 5000;
			serialPort.Handshake = Handshake.None;
			serialPort.WriteBufferSize = 8192;

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Hardware)
					{
						serialPort.RtsEnable = true;
						serialPort.DtrEnable = true;
						Thread.Sleep(60);
						serialPort.DtrEnable = false;
						Thread.Sleep(100);
						serialPort.RtsEnable = false;
					}
					else serialPort.WriteLine(protocolSettings.ResetDevice.Command);

					serialPort.Close();

					Thread.Sleep(3000);

					logger.Info("Reset done.");
				}

				serialPort.BaudRate = protocolSettings.BaudRate;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();
			}
			catch (System.Exception e)
			{
				string errorMessage = "Error opening serial port " + serialPort.PortName +
					" or resetting the device. Reason: " + e.Message;

				logger.Info(errorMessage);
				serialPort.Close();
				throw new Exception(errorMessage);
			}

			logger.Info("Serial port " + serialPort.PortName + " opened.");

			Stm32h7xxIsp stm32h7xxIsp = new Stm32h7xxIsp(new SerialIspConnection(serialPort));

			Thread.Sleep(1000);


			try
			{
				if (!protocolSettings.AlreadyInitialized)
				{
					logger.Info("Trying to sychronize with the target.");
					if (!stm32h7xxIsp.Synchronize(true))
					{
						logger.Info("Could not synchronize with the target.");
						return false;
					}
					// The buffers are cleared after sync so that leftover bytes do not reach the
					// first command.
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();
				}
				if (CheckForStop()) return false;

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspEraseFlashOperation eraseOperation =
						new Stm32h7xxIspEraseFlashOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspProgramRamOperation programRamOperation =
						new Stm32h7xxIspProgramRamOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspProgramFlashOperation programOperation =
						new Stm32h7xxIspProgramFlashOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Stm32h7xxIspExecuteOperation executeOperation =
						new Stm32h7xxIspExecuteOperation(stm32h7xxIsp,
							operationsSettings.ExecuteOperationSettings.Address);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// MBL chain variant for Stm32h7xx with DestinationDistance - 1 nodes. The last node's COM2
		/// is configured with SetUart at even parity and one stop bit, while the other ports get
		/// only a rate. At the end that COM2 returns to DEFAULT_BAUD_RATE with no parity.
		/// </summary>
		private bool UseStm32h7xxIspWithMBL(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting Stm32h7xxIspWithMBL protocol.");

			allOperationsWereSkipped = true;

			SerialPort serialPort = new SerialPort();
			FlashNet flashNet = null;

			int destinationDistance = protocolSettings.DestinationDistance - 1;
			MBL[] mbls = new MBL[destinationDistance];

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.PortName = protocolSettings.ComPortName;
					serialPort.Parity = Parity.None;
					serialPort.StopBits = StopBits.One;
					serialPort.NewLine = "\r\n";
					serialPort.Encoding = Encoding.ASCII;
					serialPort.ReadTimeout = 5000;
					serialPort.WriteTimeout = 5000;
					serialPort.Handshake = Handshake.XOnXOff;
					serialPort.WriteBufferSize = 8192;
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Software)
					{
						serialPort.WriteLine(protocolSettings.ResetDevice.Command);
					}

					serialPort.Close();

					Thread.Sleep(12000);

					logger.Info("Reset done.");
				}

				serialPort.PortName = protocolSettings.ComPortName;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.Encoding = Encoding.ASCII;
				serialPort.ReadTimeout = 90000;
				serialPort.WriteTimeout = 90000;
				serialPort.WriteBufferSize = 8192;
				serialPort.BaudRate = DEFAULT_BAUD_RATE;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");


				flashNet = new FlashNet(serialPort);

				for (int i = 0; i < mbls.Length; i++)
				{
					mbls[i] = new MBL(flashNet, (byte)(i + 1));
				}

				Thread.Sleep(1000);

				for (int i = 0; i < mbls.Length; i++)
				{
					int communicationPath = 1;
					if (i < protocolSettings.CommunicationPaths.Length)
						communicationPath = protocolSettings.CommunicationPaths[i];

					logger.Info("Trying to set communcation path: " + communicationPath.ToString() +
						" to mbl: " + i.ToString() + ".");
					if (!mbls[i].SetCommunicationPath(communicationPath))
					{
						throw new Exception("Problem with setting communication path!");
					}
				}

				{
					// The last node is handled first so the raise still runs from the far end
					// toward the host; the loop below then covers the rest, from the
					// second-to-last node down.
					MBL lastMbl = mbls.Last();

					logger.Info("Trying to set uart: " + protocolSettings.BaudRate +
						" to last mbl on COM2.");
					if (!lastMbl.SetUart("COM2", protocolSettings.BaudRate, 'e', 1))
					{
						throw new Exception("Problem with setting uart!");
					}
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to last mbl on COM1.");
					if (!lastMbl.SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
				for (int i = mbls.Length - 2; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}

				Thread.Sleep(1000);

				serialPort.BaudRate = protocolSettings.BaudRate;
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				Thread.Sleep(200);

				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				logger.Info("Checking for version.");

				string versions = mbls[destinationDistance - 1].CheckVersion();
				versions = mbls[destinationDistance - 1].CheckVersion();
				string hwid = mbls[destinationDistance - 1].CheckId();

				logger.Info("Versions: " + versions + ".");

				GetVersions(versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash);

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, hardwareVersion, cpuid, protocolVersion, hwid, gitHash);

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					for (int i = 0; i < mbls.Length; i++)
					{
						logger.Info("Trying to set crystal frequency.");
						if (!mbls[i].SetIapClock(correctTarget.CrystalFrequency))
						{
							throw new Exception("Problem with setting crystal frequency!");
						}
					}

					if (correctTarget.IdentitySettings.ShouldCheckId)
					{
						logger.Info("Checking for target id.");
						string targetHardwareId = hwid;

						logger.Info("Id: " + targetHardwareId + ".");
						if (targetHardwareId != correctTarget.IdentitySettings.Id)
						{
							logger.Info("Target id check failed.");
							throw new Exception("Hardware and firmware mismatch.");
						}
						logger.Info("Target id check succsess.");
					}

					logger.Info("Trying to set communcation mode.");

					// mbls.Last() and mbls[destinationDistance - 1] name the same node, since the
					// array length is destinationDistance.
					if (!mbls.Last().SetCommunicationMode(
						MBL.CommunicationMode.Line))
					{
						return false;
					}

					// With AlreadyInitialized set, neither boot mode nor Synchronize is sent, but
					// line mode is still set on the last node.
					if (!protocolSettings.AlreadyInitialized)
					{
						logger.Info("Trying to put next device in boot mode.");
						if (!mbls.Last().PutNextDeviceInBootMode())
						{
							return false;
						}
					}

					if (CheckForStop()) return false;

					Thread.Sleep(1000);

					Stm32h7xxIsp stm32h7xxIsp =
					new Stm32h7xxIsp(new MblIspConnection(mbls.Last()));

					Thread.Sleep(1000);

					if (!protocolSettings.AlreadyInitialized)
					{
						logger.Info("Trying to sychronize with the target.");
						if (!stm32h7xxIsp.Synchronize(true))
						{
							logger.Info("Could not synchronize with the target.");
							return false;
						}
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();

					}
					if (CheckForStop()) return false;

					if (operationsSettings.EraseFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspEraseFlashOperation eraseOperation =
						new Stm32h7xxIspEraseFlashOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.EraseFlashOperationSettings.EraseType);
						OnOperationBeginning(new OperationBeginningEventArgs(eraseOperation));

						logger.Info("Trying to erase flash.");

						if (!eraseOperation.Execute())
						{
							logger.Info("Erase operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramRamOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspProgramRamOperation programRamOperation =
						new Stm32h7xxIspProgramRamOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap);
						OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

						logger.Info("Trying to program RAM.");

						if (!programRamOperation.Execute())
						{
							logger.Info("Program RAM operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute &&
						correctTarget.MemoryMapSettings.MemoryMap != null)
					{
						Stm32h7xxIspProgramFlashOperation programOperation =
						new Stm32h7xxIspProgramFlashOperation(stm32h7xxIsp,
							correctTarget.MemoryMapSettings.MemoryMap, correctTarget.FlashDevice,
							operationsSettings.ProgramFlashOperationSettings.BufferAddress,
							operationsSettings.ProgramFlashOperationSettings.MaxBufferLength);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}

					if (CheckForStop()) return false;

					if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
					{
						Stm32h7xxIspExecuteOperation executeOperation =
						new Stm32h7xxIspExecuteOperation(stm32h7xxIsp,
							operationsSettings.ExecuteOperationSettings.Address);
						OnOperationBeginning(new OperationBeginningEventArgs(executeOperation));

						logger.Info("Trying to execute.");

						if (!executeOperation.Execute())
						{
							logger.Info("Execute operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}

				logger.Info("Trying to set communcation mode.");

				// Packet mode goes back to the last node before any rate is lowered.
				if (!mbls[destinationDistance - 1].SetCommunicationMode(
					MBL.CommunicationMode.Packet))
				{
					throw new Exception("Problem with setting communication mode!");
				}

				{
					// The restore mirrors the raise: the last node's COM2 goes back through
					// SetUart with no parity, then its COM1, then the others from the
					// second-to-last node down.
					MBL lastMbl = mbls.Last();

					logger.Info("Trying to set uart to last mbl: " + DEFAULT_BAUD_RATE + " 1 n  on COM2.");
					if (!lastMbl.SetUart("COM2", DEFAULT_BAUD_RATE, 'n', 1))
					{
						throw new Exception("Problem with setting uart!");
					}
					logger.Info("Trying to set baudrate to last mbl: " + DEFAULT_BAUD_RATE + " on COM1.");
					if (!lastMbl.SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
				for (int i = mbls.Length - 2; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Works through an SDPHostIsp object built from the port name, with no SerialPort, stop
		/// checks or try block, so exceptions reach Execute unwrapped. RAM is programmed from the
		/// target's StartAddress and HexFileName without a memory-map check. Execute calls Go
		/// directly without raising OperationBeginning. No empty operation is raised, though the
		/// out flag still drives Skipped.
		/// </summary>
		private bool UseSDPHostIsp(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting SDPHostIsp protocol.");

			allOperationsWereSkipped = true;

			SDPHostIsp sdpHostIsp = new SDPHostIsp(protocolSettings.ComPortName);

			if (!protocolSettings.AlreadyInitialized)
			{
				logger.Info("Trying to sychronize with the target.");
				if (!sdpHostIsp.Synchronize())
				{
					logger.Info("Could not synchronize with the target.");
					return false;
				}
			}

			TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

			if (correctTarget == null)
			{
				logger.Info("Unhandled target.");
			}
			else
			{


				if (operationsSettings.ProgramRamOperationSettings.ShouldExecute)
				{
					SDPHostIspProgramRamOperation programRamOperation =
					new SDPHostIspProgramRamOperation(sdpHostIsp,
					correctTarget.MemoryMapSettings.StartAddress,
					correctTarget.MemoryMapSettings.HexFileName);
					OnOperationBeginning(new OperationBeginningEventArgs(programRamOperation));

					logger.Info("Trying to program RAM.");

					if (!programRamOperation.Execute())
					{
						logger.Info("Program RAM operation failed.");
						return false;
					}

					allOperationsWereSkipped = false;
				}

				if (operationsSettings.ExecuteOperationSettings.ShouldExecute)
				{
					logger.Info("Trying to execute.");

					if (!sdpHostIsp.Go(operationsSettings.ExecuteOperationSettings.Address))
					{
						logger.Info("Execute operation failed.");
						return false;
					}

					allOperationsWereSkipped = false;
				}
			}

			return true;
		}

		/// <summary>
		/// Like the SDP routine, it works through a host tool object built from the port name, with
		/// no try block or stop checks. Erase runs whenever enabled, even with no matching target,
		/// and calls EraseExternalFlash. Programming needs a matching target and uses its
		/// HexFileName, and reset calls Reset directly.
		/// </summary>
		private bool UseBlHostIsp(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting BlHostIsp protocol.");

			allOperationsWereSkipped = true;

			BlHostIsp blHostIsp = new BlHostIsp(protocolSettings.ComPortName);

			if (!protocolSettings.AlreadyInitialized)
			{


				logger.Info("Trying to sychronize with the target.");
				// Allows up to 50 Synchronize calls with 200 ms between failures. The counter
				// reaches 0 on the 50th failure, which returns false after 49 pauses, 9.8 s of
				// waiting in all.
				int tries = 50;
				while (!blHostIsp.Synchronize())
				{
					tries--;
					if (tries == 0)
					{
						logger.Info("Could not synchronize with the target.");
						return false;
					}
					Thread.Sleep(200);
				}
			}
			// Selection runs after sync, but its result gates only the programming step.
			TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, null, "", null, "", "");

			if (correctTarget == null)
			{
				logger.Info("Unhandled target.");
			}

			if (operationsSettings.EraseFlashOperationSettings.ShouldExecute)
			{
				logger.Info("Trying to erase Flash.");
				if (!blHostIsp.EraseExternalFlash())
				{
					logger.Info("Flash erasing failed.");
					return false;
				}

				allOperationsWereSkipped = false;
			}


			if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute && correctTarget != null)
			{
				BlHostIspProgramFlashOperation programFile =
				new BlHostIspProgramFlashOperation(blHostIsp, correctTarget.MemoryMapSettings.HexFileName);
				OnOperationBeginning(new OperationBeginningEventArgs(programFile));

				logger.Info("Trying to program Flash.");

				if (!programFile.Execute())
				{
					logger.Info("Program Flash operation failed.");
					return false;
				}

				allOperationsWereSkipped = false;
			}


			if (operationsSettings.ResetOperationSettings.ShouldExecute)
			{
				logger.Info("Trying to reset the device.");

				if (!blHostIsp.Reset())
				{
					logger.Info("Reset failed.");
					return false;
				}

				allOperationsWereSkipped = false;
			}

			return true;
		}

		/// <summary>
		/// XCP over the same MBL chain as the Stm32h7xx variant, including even parity on the last
		/// node's COM2. Once the last node is in line mode, only program flash is offered, using
		/// the target's HexFileName. There is no boot-mode or synchronize step.
		/// </summary>
		private bool UseXCPIspWithMBL(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting XCPIspWithMBL protocol.");

			allOperationsWereSkipped = true;

			SerialPort serialPort = new SerialPort();
			FlashNet flashNet = null;

			int destinationDistance = protocolSettings.DestinationDistance - 1;
			MBL[] mbls = new MBL[destinationDistance];

			//Open the serial port
			try
			{
				logger.Info("Trying to open serial port.");

				if (protocolSettings.ResetDevice.ShouldExecute)
				{
					serialPort.PortName = protocolSettings.ComPortName;
					serialPort.Parity = Parity.None;
					serialPort.StopBits = StopBits.One;
					serialPort.NewLine = "\r\n";
					serialPort.Encoding = Encoding.ASCII;
					serialPort.ReadTimeout = 5000;
					serialPort.WriteTimeout = 5000;
					serialPort.Handshake = Handshake.XOnXOff;
					serialPort.WriteBufferSize = 8192;
					serialPort.BaudRate = protocolSettings.ResetDevice.BaudRate;
					OpenSerialWithRetries(serialPort);
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();

					logger.Info("Trying to reset device.");

					if (protocolSettings.ResetDevice.ResetType == ResetTypes.Software)
					{
						serialPort.WriteLine(protocolSettings.ResetDevice.Command);
					}

					serialPort.Close();

					Thread.Sleep(12000);

					logger.Info("Reset done.");
				}

				serialPort.PortName = protocolSettings.ComPortName;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.Encoding = Encoding.ASCII;
				serialPort.ReadTimeout = 90000;
				serialPort.WriteTimeout = 90000;
				serialPort.WriteBufferSize = 8192;
				serialPort.BaudRate = DEFAULT_BAUD_RATE;
				OpenSerialWithRetries(serialPort);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");


				flashNet = new FlashNet(serialPort);

				for (int i = 0; i < mbls.Length; i++)
				{
					mbls[i] = new MBL(flashNet, (byte)(i + 1));
				}

				Thread.Sleep(1000);

				for (int i = 0; i < mbls.Length; i++)
				{
					int communicationPath = 1;
					if (i < protocolSettings.CommunicationPaths.Length)
						communicationPath = protocolSettings.CommunicationPaths[i];

					logger.Info("Trying to set communcation path: " + communicationPath.ToString() +
						" to mbl: " + i.ToString() + ".");
					if (!mbls[i].SetCommunicationPath(communicationPath))
					{
						throw new Exception("Problem with setting communication path!");
					}
				}

				{
					MBL lastMbl = mbls.Last();

					logger.Info("Trying to set uart: " + protocolSettings.BaudRate +
						" to last mbl on COM2.");
					if (!lastMbl.SetUart("COM2", protocolSettings.BaudRate, 'e', 1))
					{
						throw new Exception("Problem with setting uart!");
					}
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to last mbl on COM1.");
					if (!lastMbl.SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
				for (int i = mbls.Length - 2; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + protocolSettings.BaudRate +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", protocolSettings.BaudRate))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}

				Thread.Sleep(1000);

				serialPort.BaudRate = protocolSettings.BaudRate;
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				Thread.Sleep(200);

				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				logger.Info("Serial port " + serialPort.PortName + " opened.");

				logger.Info("Checking for version.");

				string versions = mbls[destinationDistance - 1].CheckVersion();
				versions = mbls[destinationDistance - 1].CheckVersion();
				string hwid = mbls[destinationDistance - 1].CheckId();

				logger.Info("Versions: " + versions + ".");

				GetVersions(versions, out uint? hardwareVersion, out uint? wbmPresence, out string cpuid, out uint? protocolVersion, out string gitHash);

				TargetSettings correctTarget = GetTheCorrectTargetSettings(targetsSettings, hardwareVersion, cpuid, protocolVersion, hwid, gitHash);

				if (correctTarget == null)
				{
					logger.Info("Unhandled target.");
				}
				else
				{
					for (int i = 0; i < mbls.Length; i++)
					{
						logger.Info("Trying to set crystal frequency.");
						if (!mbls[i].SetIapClock(correctTarget.CrystalFrequency))
						{
							throw new Exception("Problem with setting crystal frequency!");
						}
					}

					if (correctTarget.IdentitySettings.ShouldCheckId)
					{
						logger.Info("Checking for target id.");
						string targetHardwareId = hwid;

						logger.Info("Id: " + targetHardwareId + ".");
						if (targetHardwareId != correctTarget.IdentitySettings.Id)
						{
							logger.Info("Target id check failed.");
							throw new Exception("Hardware and firmware mismatch.");
						}
						logger.Info("Target id check succsess.");
					}

					logger.Info("Trying to set communcation mode.");

					if (!mbls.Last().SetCommunicationMode(
						MBL.CommunicationMode.Line))
					{
						return false;
					}

					if (CheckForStop()) return false;

					Thread.Sleep(1000);

					XCPIsp xcpIsp =
					new XCPIsp(new MblIspConnection(mbls.Last()));

					Thread.Sleep(1000);

					if (CheckForStop()) return false;

					// Only the enabled flag is checked; correctTarget is non-null in this branch,
					// and no memory map is required.
					if (operationsSettings.ProgramFlashOperationSettings.ShouldExecute)
					{
						XCPIspProgramFlashOperation programOperation =
						new XCPIspProgramFlashOperation(xcpIsp, correctTarget.MemoryMapSettings.HexFileName);
						OnOperationBeginning(new OperationBeginningEventArgs(programOperation));

						logger.Info("Trying to program Flash.");

						if (!programOperation.Execute())
						{
							logger.Info("Program Flash operation failed.");
							return false;
						}

						allOperationsWereSkipped = false;
					}
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}

				logger.Info("Trying to set communcation mode.");

				if (!mbls[destinationDistance - 1].SetCommunicationMode(
					MBL.CommunicationMode.Packet))
				{
					throw new Exception("Problem with setting communication mode!");
				}

				{
					MBL lastMbl = mbls.Last();

					logger.Info("Trying to set uart to last mbl: " + DEFAULT_BAUD_RATE + " 1 n  on COM2.");
					if (!lastMbl.SetUart("COM2", DEFAULT_BAUD_RATE, 'n', 1))
					{
						throw new Exception("Problem with setting uart!");
					}
					logger.Info("Trying to set baudrate to last mbl: " + DEFAULT_BAUD_RATE + " on COM1.");
					if (!lastMbl.SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
				for (int i = mbls.Length - 2; i >= 0; i--)
				{
					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM2.");
					if (!mbls[i].SetBaudRate("COM2", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}

					logger.Info("Trying to set baudrate: " + DEFAULT_BAUD_RATE +
						" to mbl: " + i.ToString() + " on COM1.");
					if (!mbls[i].SetBaudRate("COM1", DEFAULT_BAUD_RATE))
					{
						throw new Exception("Problem with setting baudrate!");
					}
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "ISP operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}
			finally
			{
				serialPort.Close();
			}

			return true;
		}

		/// <summary>
		/// Runs only the external application step and opens no connection of its own.
		/// </summary>
		private bool UseNone(out bool allOperationsWereSkipped)
		{
			logger.Info("Starting without protocol.");
			allOperationsWereSkipped = true;
			try
			{
				if (operationsSettings.RunExternalApplicationOperationSettings.ShouldExecute)
				{
					string Arguments = operationsSettings.RunExternalApplicationOperationSettings.Arguments;
					if (!String.IsNullOrEmpty(Arguments))
					{
						// Placeholders are filled before the process starts. {~COM_NAME} and
						// {~COM_BAUDRATE} come from the protocol settings, and {~CSP_X} and
						// {~CSP_Y} from the centre of ParentFormRectangle. A form at 100,50 sized
						// 800 by 600 gives 500 and 350. Without a rectangle the CSP placeholders
						// stay as literal text, and null or empty arguments are passed on
						// unchanged.
						Arguments = Arguments.Replace("{~COM_NAME}", protocolSettings.ComPortName);
						Arguments = Arguments.Replace("{~COM_BAUDRATE}", protocolSettings.BaudRate.ToString());
						if (ParentFormRectangle != null)
						{
							Rectangle ParentRectangle = (Rectangle)ParentFormRectangle;
							int x = ParentRectangle.X + ParentRectangle.Width / 2;
							int y = ParentRectangle.Y + ParentRectangle.Height / 2;
							Arguments = Arguments.Replace("{~CSP_X}", x.ToString());
							Arguments = Arguments.Replace("{~CSP_Y}", y.ToString());
						}
					}

					RunExternalApplicationOperation runExternalApplication =
						new RunExternalApplicationOperation(
							operationsSettings.RunExternalApplicationOperationSettings.DelayBeforeStart,
							operationsSettings.RunExternalApplicationOperationSettings.DelayAfterEnd,
							operationsSettings.RunExternalApplicationOperationSettings.Application,
							Arguments,
							operationsSettings.RunExternalApplicationOperationSettings.SuccessCode
						);
					
					OnOperationBeginning(new OperationBeginningEventArgs(runExternalApplication));

					logger.Info("Trying run external application.");

					// A false result returns false at once, without raising the empty operation.
					if (!runExternalApplication.Execute())
					{
						return false;
					}

					allOperationsWereSkipped = false;
				}

				if (allOperationsWereSkipped == true)
				{
					logger.Info("All operations were Skipped.");
					EmptyOperation emptyOperation = new EmptyOperation(SKIPPED_TEXT, null);
					OnOperationBeginning(new OperationBeginningEventArgs(emptyOperation));
					emptyOperation.Execute();
				}
			}
			catch (System.Exception e)
			{
				string errorMessage = "'No protocol' operation failed. Reason: " + e.Message;
				logger.Info(errorMessage);
				throw new Exception(errorMessage);
			}

			return true;
		}

		/// <summary>
		/// Execute the step operation. Checks for the operations and then calls 
		/// spesific functions
		/// </summary>
		public override bool Execute()
		{
			// base.Execute runs first; then the protocol type and DestinationDistance pick one
			// routine. A distance above 1 selects the MBL chain variant of each ISP protocol. SDP
			// and BlHost reject distances above 1, and XCP rejects exactly 1. An unmatched
			// protocol type runs nothing and leaves the flag true, so Skipped is called and true
			// is returned.
			base.Execute();

			bool allOperationsWereSkipped = true;

			// The brace-less outer ifs rely on each inner if/else being a single statement, so
			// adding a statement between them would change which else pairs with which if.
			if (protocolSettings.ProtocolType == ProtocolTypes.Lpc2xxxIsp)
				if (protocolSettings.DestinationDistance > 1)
				{
					if (!UseLpc2xxxIspWithMBL(out allOperationsWereSkipped)) return false;
				}
				else
				{
					if (!UseLpc2xxxIsp(out allOperationsWereSkipped)) return false;
				}
			else if (protocolSettings.ProtocolType == ProtocolTypes.Lpc43xxIsp)
				if (protocolSettings.DestinationDistance > 1)
				{
					if (!UseLpc43xxIspWithMBL(out allOperationsWereSkipped)) return false;
				}
				else
				{
					if (!UseLpc43xxIsp(out allOperationsWereSkipped)) return false;
				}
			else if (protocolSettings.ProtocolType == ProtocolTypes.PrinomexCheckSum)
			{
				if (!UsePrinomexCheckSum(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.MBL)
			{
				if (!UseMBL(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.BTClamps)
			{
				if (!UseBTClamps(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.Stm32h7xxIsp)
				if (protocolSettings.DestinationDistance > 1)
				{
					if (!UseStm32h7xxIspWithMBL(out allOperationsWereSkipped)) return false;
				}
				else
				{
					if (!UseStm32h7xxIsp(out allOperationsWereSkipped)) return false;
				}
			else if (protocolSettings.ProtocolType == ProtocolTypes.SDPHostIsp)
			{
				if (protocolSettings.DestinationDistance > 1)
				{
					logger.Error("Only Distance 1 is supported!");
					return false;
				}
				if (!UseSDPHostIsp(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.BlHostIsp)
			{
				if (protocolSettings.DestinationDistance > 1)
				{
					logger.Error("Only Distance 1 is supported!");
					return false;
				}
				if (!UseBlHostIsp(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.XCPIsp)
			{
				if (protocolSettings.DestinationDistance == 1)
				{
					logger.Error("Only Distance >1 is supported!");
					return false;
				}
				if (!UseXCPIspWithMBL(out allOperationsWereSkipped)) return false;
			}
			else if (protocolSettings.ProtocolType == ProtocolTypes.None)
				if (!UseNone(out allOperationsWereSkipped)) return false;


			// Skipped runs only after a routine returned true having run nothing; a false return
			// leaves it uncalled.
			if (allOperationsWereSkipped) Skipped();
			return true;
		}
		/// <summary>
		/// Initialize member variables with empty values.
		/// </summary>
		private void Initialize()
		{
			// Defaults are empty texts, an Lpc2xxxIsp protocol at DEFAULT_BAUD_RATE on COM1 with
			// the other values shown, and fresh operation settings. Targets stay null until
			// FromXml sets them.
			description = "";
			instructions = "";
			protocolSettings = new ProtocolSettings(
				ProtocolTypes.Lpc2xxxIsp,
				DEFAULT_BAUD_RATE,
				false,
				"COM1", 1, new int[] { 1 });
			targetsSettings = null;
			operationsSettings = new OperationsSettings();
		}

		/// <summary>
		/// Read xml data from the read file
		/// </summary>
		/// <param name="value">XmlStepOperation read from the file</param>

		public static StepOperation FromXml(XmlStepOperation value)
		{
			// Starts from a constructed instance and replaces every field from the XML object.
			// Targets are converted one by one in file order, which becomes the order
			// GetTheCorrectTargetSettings tries them in.
			StepOperation toBeReturned = new StepOperation();

			toBeReturned.description = value.Description;
			toBeReturned.instructions = value.Instructions;

			toBeReturned.protocolSettings =
			ProtocolSettings.FromXml(value.ProtocolSettings);

			toBeReturned.targetsSettings =
			new TargetSettings[value.TargetsSettings.Length];

			for (int i = 0; i < toBeReturned.targetsSettings.Length; ++i)
			{
				toBeReturned.targetsSettings[i] =
				TargetSettings.FromXml(value.TargetsSettings[i]);
			}

			toBeReturned.operationsSettings =
			OperationsSettings.FromXml(value.OperationsSettings);

			return toBeReturned;
		}
	}
}

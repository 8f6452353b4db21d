using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
	/// <summary>Execute operation settings.
	/// </summary>
	public class ExecuteOperationSettings
	{
		/// <summary>
		/// Backing fields for the settings; only the constructor writes them, and FromXml copies
		/// each one unchanged from the serialized form.
		/// </summary>
		private bool shouldExecute;
		private uint address;
		private Lpc2xxxIsp.ExecutionModes executionMode;
		private bool willReturn;
		private uint delayAfter;
		private bool reopenPort;

		/// <summary>Gets or sets a value indicating whether IspMonitor should send the "Go" command and start the executing.
		/// </summary>
		public bool ShouldExecute { get => shouldExecute; set => shouldExecute = value; }

		/// <summary>Gets or sets the address where to branch to when executed.
		/// </summary>
		public uint Address { get => address; set => address = value; }

		/// <summary>Gets or sets the execution mode (Arm/Thumb mode).
		/// </summary>
		public Lpc2xxxIsp.ExecutionModes ExecutionMode { get => executionMode; set => executionMode = value; }

		/// <summary>Gets or sets a value indicating whether the program will return after execution and leaves IspMonitor still running.
		/// </summary>
		public bool WillReturn { get => willReturn; set => willReturn = value; }

		/// <summary>Gets or sets the delay after execution in milliseconds before the IspMonitor continues with closing the port and checking for a FlashSignature.
		/// </summary>
		public uint DelayAfter { get => delayAfter; set => delayAfter = value; }

		/// <summary>Gets or sets a value indicating whether IspMonitor should start the Lpc2xxxIsp again at a different baud rate to for instance get the response to an Ioctl.
		/// </summary>
		public bool ReopenPort { get => reopenPort; set => reopenPort = value; }

		/// <summary>Initializes a new instance of the ExecuteOperationSettings class.
		/// </summary>
		/// <param name="shouldExecute">if set to <c>true</c> [should execute].</param>
		/// <param name="address">The address.</param>
		/// <param name="executionMode">The execution mode.</param>
		/// <param name="willReturn">if set to <c>true</c> [will return].</param>
		/// <param name="delayAfter">The delay after.</param>
		/// <param name="reopenPort">if set to <c>true</c> [reopen port].</param>
		public ExecuteOperationSettings(bool shouldExecute, uint address, Lpc2xxxIsp.ExecutionModes executionMode, bool willReturn, uint delayAfter, bool reopenPort)
		{
			// The flags are stored as given; no check is made that Address lies in a sector or
			// that DelayAfter is non-zero.
			this.shouldExecute = shouldExecute;
			this.address = address;
			this.executionMode = executionMode;
			this.willReturn = willReturn;
			this.delayAfter = delayAfter;
			this.reopenPort = reopenPort;
		}

		/// <summary>Loads the ExecuteOperationSettings from an XmlReader.
		/// </summary>
		/// <param name="value">The value.</param>
		public static ExecuteOperationSettings FromXml(XmlExecuteOperationSettings value)
		{
			// Builds the runtime settings from the XML form field by field. A value that is
			// missing from the XML keeps its default (false or 0), so an incomplete file gives
			// ShouldExecute false and does not start the program.
			return new ExecuteOperationSettings(value.ShouldExecute, value.Address, value.ExecutionMode, value.WillReturn, value.DelayAfter, value.ReopenPort);
		}

		/// <summary>ExecuteOperationSettings.
		/// </summary>
		[XmlRoot("ExecuteOperationSettings")]
		public class XmlExecuteOperationSettings
		{
			/// <summary>If the device should be executed.
			/// </summary>
			[XmlElement(ElementName = "ShouldExecute")]
			public bool ShouldExecute;

			/// <summary>Execution address.
			/// </summary>
			[XmlElement(ElementName = "Address")]
			public uint Address;

			/// <summary>Arm or Thumb execution mode.
			/// </summary>
			[XmlElement(ElementName = "ExecutionMode")]
			public Lpc2xxxIsp.ExecutionModes ExecutionMode;

			/// <summary>If the program leaves the IspMonitor after execution
			/// (i.e. the program doesn't restart the part).
			/// </summary>
			[XmlElement(ElementName = "WillReturn")]
			public bool WillReturn;

			/// <summary>Delays the specified value in milliseconds,
			/// after the program was executed before checking for a
			/// response.
			/// </summary>
			[XmlElement(ElementName = "DelayAfter")]
			public uint DelayAfter;

			/// <summary>If the port is to be reopened after execution,
			/// either in IspMode or normally. This is to be able to
			/// check if the device was flash programmed correctly.
			/// Can be used for instance with ReadPartId (the device
			/// would then respond at 115200 baud instead of 9.6 kbaud).
			/// </summary>
			[XmlElement(ElementName = "ReopenPort")]
			public bool ReopenPort;
		}
	}
}

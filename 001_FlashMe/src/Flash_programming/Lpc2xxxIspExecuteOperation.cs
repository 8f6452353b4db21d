using System.Linq;

namespace FlashMe.Flash_programming
{
	/// <summary>Execute operation using the Lpc2xxxIsp communciations.
	/// </summary>
	public class Lpc2xxxIspExecuteOperation : Operation
	{
		/// <summary>
		/// Target address and instruction set for the jump. They are fixed when the operation is
		/// built.
		/// </summary>
		private Lpc2xxxIsp isp;
		private uint address;
		private Lpc2xxxIsp.ExecutionModes executionMode;

		/// <summary>Name of the Operation. This will appear in the MainWindow's list of operations.
		/// </summary>
		public override string Name
		{
			get { return "Executing"; }
		}

		/// <summary>This method is called from Lpc2xxxIspMonitor to execute the code.
		/// </summary>
		public override bool Execute()
		{
			// The base call runs before the stop check.
			base.Execute();

			// A stop request is honoured only before the jump. Once "G" has been sent, the
			// operation cannot be cancelled.
			if (CheckForStop())
			{
				return false;
			}

			SetPercentCompleted(0);

			if (!isp.Go(address, executionMode))
			{
				return false;
			}

			SetPercentCompleted(100);
			return true;
		}

		/// <summary>Initializes a new instance of the Lpc2xxxIspExecuteOperation class.
		/// </summary>
		/// <param name="isp">The Lpc2xxxIsp object.</param>
		/// <param name="address">The execution address.</param>
		/// <param name="executionMode">The execution mode.</param>
		public Lpc2xxxIspExecuteOperation(Lpc2xxxIsp isp, uint address, Lpc2xxxIsp.ExecutionModes executionMode)
		{
			this.isp = isp;
			this.address = address;
			this.executionMode = executionMode;
		}
	}
}

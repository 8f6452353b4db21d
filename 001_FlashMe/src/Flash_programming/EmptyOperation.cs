/*
 * Stands in as a step that touches no device: Execute reports 0%, optionally pauses, reports 100%,
 * then returns the base class's result.
 */
namespace FlashMe.Flash_programming
{
    public class EmptyOperation : Operation
    {

        private string name;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep; null skips the pause entirely.
        /// </summary>
        private int? timeout;

        public override string Name
        {
            get { return name; }
        }

        public override bool Execute()
        {
            SetPercentCompleted(0);

            if (timeout != null)
            {
                System.Threading.Thread.Sleep(timeout.Value);
            }

            SetPercentCompleted(100);

            return base.Execute();
        }

        public EmptyOperation(string name, int? timeout = null)
        {
            this.name = name;
            this.timeout = timeout;
        }
    }
}

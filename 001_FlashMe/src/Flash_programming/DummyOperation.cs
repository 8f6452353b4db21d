/*
 * Simulates a slow operation: Execute reports progress 0 to 99 every 10 ms, then 100, and returns
 * true.
 */
namespace FlashMe.Flash_programming
{
 
   class DummyOperation:Operation
    {
        private string name;
        public override string Name { get=>name; }

        private bool Nop()
        {
            for (int i = 0; i < 100; i++)
            {
                SetPercentCompleted(i);
                System.Threading.Thread.Sleep(10);
            }

            // The loop stops at 99, so completion is reported here after about one second.
            SetPercentCompleted(100);
            return true;
        }
        public override bool Execute()
        {
            base.Execute();
            return Nop();
        }
        public DummyOperation(string name) { this.name = name; }
    }   
}

/*
 * Runs one ESP32 flash verify through MBL as an Operation. Progress moves from 0 to 100 only when
 * the verify succeeds; a failed verify returns false with progress left at 0.
 */
namespace FlashMe.Flash_programming
{
    public class Esp32VerifyFlashOperation : Operation
    {
        private MBL mbl;

        public override string Name => "Verifying Esp32 FLASH";

        public override bool Execute()
        {
            base.Execute();
            
            SetPercentCompleted(0);

            if (!mbl.Esp32VerifyFlash())
            {
                return false;
            }
            SetPercentCompleted(100);
            return true;
        }

        public Esp32VerifyFlashOperation(MBL mbl)
        {
            this.mbl = mbl;
        }
    }
}

/*
 * Resets the Esp32 through MBL as a single step, reporting 0 and then 100 percent; if the reset
 * call fails it returns false without reporting 100.
 */
namespace FlashMe.Flash_programming
{
   public class Esp32ResetOperation : Operation
   {
      #region Variable declarations

      private MBL mbl;
      #endregion


      #region Internal Mechanics

      public override string Name{
         get{return "Resetting Esp32";}
      }

      public override bool Execute(){
         base.Execute();
         SetPercentCompleted(0.0);

         if (!mbl.Esp32Reset())
            return false;

         SetPercentCompleted(100.0);

         return true;
      }

      #endregion


      #region Initialization

      public Esp32ResetOperation(MBL mbl){
         this.mbl=mbl;
      }
      #endregion
   }
}

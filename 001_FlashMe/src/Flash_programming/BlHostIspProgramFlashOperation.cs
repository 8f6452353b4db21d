/*
 * Writes a file to external flash through BlHostIsp, passing SetPercentCompleted as the callback
 * so the percentages parsed from blhost's output lines become this operation's progress. If the
 * write fails, it returns false before setting 100.
 */
using System;

namespace FlashMe.Flash_programming
{
   class BlHostIspProgramFlashOperation:Operation
   {
      #region Variable declarations

      private BlHostIsp isp;
      private String filename;

      #endregion


      #region Internal mechanics

      public override String Name{
         get{return "Programming Flash";}
      }

      public override Boolean Execute() {
         base.Execute();
         SetPercentCompleted(0.0);
         if(!isp.WriteFileToExternalFlash(filename,SetPercentCompleted)) return false;
         SetPercentCompleted(100.0);
         return true;
      }

      #endregion


      #region Initialization

      public BlHostIspProgramFlashOperation(BlHostIsp isp,String filename){
         this.isp=isp;
         this.filename=filename;
      }

      #endregion
   }
}

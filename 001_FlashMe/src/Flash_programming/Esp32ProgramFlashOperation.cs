/*
 * Flashes a file to an Esp32 through MBL. It connects, switches the baudrate, announces the target
 * address, file length and block size, and then sends the file block by block. Each step returns
 * false on the first failure, and progress follows the number of bytes read.
 */
using System;
using System.IO;

namespace FlashMe.Flash_programming
{
   public class Esp32ProgramFlashOperation : Operation
   {
      #region Variable declarations

      private MBL mbl;
      private string imageFilename;
      private uint address;
      private uint blockLength;
      private uint baudrate;
      #endregion


      #region Internal Mechanics

      public override string Name{
         get{return "Programming Esp32 FLASH";}
      }

      public override bool Execute(){
         base.Execute();
         SetPercentCompleted(0.0);

         if (!mbl.Esp32Connect())
            return false;

         if (!mbl.Esp32SetBaudrate(baudrate))
            return false;

         // The length is read before the file is opened and passed as a uint to the setup call,
         // which comes before any data is sent.
         FileInfo info = new FileInfo(imageFilename);
         if (!mbl.Esp32SetupImage(address, (uint)info.Length, blockLength))
            return false;

         using(FileStream fs=File.OpenRead(imageFilename)){
            byte[] fileBuffer=new byte[blockLength];
            int bytesRead=0;
            int totalBytesRead=0;

            while((bytesRead=fs.Read(fileBuffer,0,(int)blockLength))>0){
               // The last read can be short, so each request holds exactly the bytes read. A
               // 10000-byte file with blockLength 4096 goes out as 4096, 4096 and 1808 bytes.
               byte[] requestBuffer=new byte[bytesRead];

               Array.Copy(fileBuffer,requestBuffer,bytesRead);
               if (!mbl.Esp32WriteToFlash(requestBuffer))
                  return false;

               totalBytesRead+=bytesRead;
               SetPercentCompleted(100.0 * totalBytesRead / info.Length);
            }

            SetPercentCompleted(100.0);
            return true;
         }
      }

      #endregion


      #region Initialization

      public Esp32ProgramFlashOperation(MBL mbl,string imageFilename, uint address, uint blockLength, uint baudrate){
         this.mbl=mbl;
         this.imageFilename=imageFilename;
         this.address=address;
         this.blockLength = blockLength;
         this.baudrate = baudrate;
      }
      #endregion
   }
}

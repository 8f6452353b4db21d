/*
 * Computes a reflected CRC-16 one byte at a time from a 256-entry lookup table built once in the
 * constructor. It starts from 0xFFFF and complements the result, giving the same value as the
 * bitwise crc16 in BTClampsProgramFlashOperation before that routine swaps the bytes.
 */
using System;

namespace FlashMe.Flash_programming
{
   public class Crc16
   {
      #region Variable declarations

      private UInt16[] crc16Table=null;

      #endregion


      #region Crc Calculation

      private void GenerateCrc16Table(){
         crc16Table=new UInt16[256];
         UInt16 remainder;
         UInt16 polynomial=0x8408;

         for(UInt16 dividend=0;dividend<256;dividend++){
            remainder=dividend;

            for(UInt16 bit=8;bit>=1;--bit){
               if((remainder & 0x1)==0x0001)
                  remainder=(UInt16)((remainder >> 1) ^ polynomial);
               else
                  remainder>>=1;
            }

            crc16Table[dividend]=remainder;
         }
      }

      private UInt16 GetCrc16(UInt16 oldCrc,Byte data){
         // The low byte of the running CRC XOR the data byte selects the table entry, which is
         // then XORed with the CRC shifted right by eight bits.
         return (UInt16)((((oldCrc >> 8) & 0x00FFFFFF)) ^ crc16Table[(oldCrc ^ (data)) & 0x00FF]);
      }

      public UInt16 CalculateCrc16(Byte[] buffer){
         UInt16 result=0xFFFF;
   
         for(UInt32 index=0;index < buffer.Length;index++)
            result=GetCrc16(result,buffer[index]);

         result^=0xFFFF;
         return result;
      }

      #endregion
   


      #region Initialization

      private void Initialize(){
         GenerateCrc16Table();
      }

      public Crc16(){
         Initialize();
      }

      #endregion
   }
}

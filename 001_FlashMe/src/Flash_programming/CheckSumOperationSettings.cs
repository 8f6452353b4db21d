/*
 * Holds the settings for a checksum step: whether to run it, a mode and an address range. The
 * properties are plain get/set and nothing checks that the start lies below the end. The nested
 * XmlCheckSumOperationSettings is the shape XmlSerializer reads, and FromXml copies its four
 * fields into a new instance.
 */
using System;
using System.Xml.Serialization;


namespace FlashMe.Flash_programming
{
   public class CheckSumOperationSettings
   {
      #region Variable declarations

      private Boolean shouldExecute;
      private CheckSumModes mode;
      private UInt32 startAddress;
      private UInt32 endAddress;

      #endregion


      #region Public Properties

      public Boolean ShouldExecute{
         get{return shouldExecute;}
         set{shouldExecute=value;}
      }
      public CheckSumModes Mode{
         get{return mode;}
         set{mode=value;}
      }
      public UInt32 StartAddress{
         get{return startAddress;}
         set{startAddress=value;}
      }
      public UInt32 EndAddress{
         get{return endAddress;}
         set{endAddress=value;}
      }

      #endregion


      #region Initialization

      public CheckSumOperationSettings(Boolean shouldExecute, CheckSumModes mode, UInt32 startAddress, UInt32 endAddress){
         this.shouldExecute=shouldExecute;
         this.mode=mode;
         this.startAddress=startAddress;
         this.endAddress=endAddress;
      }

      #endregion


      #region Serialization

      [XmlRoot("CheckSumOperationSettings")]
      public class XmlCheckSumOperationSettings{
         [XmlElement(ElementName="ShouldExecute")]
         public Boolean ShouldExecute;
         [XmlElement(ElementName="StartAddress")]
         public UInt32 StartAddress;
         [XmlElement(ElementName="EndAddress")]
         public UInt32 EndAddress;
         /// <summary>
         /// When the Mode element is missing from the XML, the serializer keeps this initializer,
         /// so Mode comes out Partial. Missing ShouldExecute and address elements stay false and 0.
         /// </summary>
         [XmlElement(ElementName="Mode")]
         public CheckSumModes Mode=CheckSumModes.Partial;
      }

      public static  CheckSumOperationSettings FromXml(XmlCheckSumOperationSettings value){
         return new CheckSumOperationSettings(value.ShouldExecute,value.Mode,value.StartAddress,value.EndAddress);
      }

      #endregion
   }
}

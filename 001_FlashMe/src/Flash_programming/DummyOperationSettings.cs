/*
 * Carries a flag and a display name for a placeholder step. Its XML-serializable nested class
 * defaults these fields to false and an empty string, so elements missing from the XML keep those
 * values. FromXml copies both fields into a new instance.
 */
using System;
using System.Xml.Serialization;


namespace FlashMe.Flash_programming
{
   public class DummyOperationSettings
   { 
      #region Variable declarations

      private Boolean shouldExecute=false;
      private String name="";

      #endregion


      #region Public Properties

      public Boolean ShouldExecute{
         get{return shouldExecute;}
         set{shouldExecute=value;}
      }
      public String Name{
         get{return name;}
         set{name=value;}
      }

      #endregion


      #region Initialization

      public DummyOperationSettings(Boolean shouldExecute, String name){
         this.shouldExecute=shouldExecute;
         this.name=name;
      }

      #endregion


      #region Serialization

      [XmlRoot("DummyOperationSettings")]
      public class XmlDummyOperationSettings{
         [XmlElement(ElementName="ShouldExecute")]
         public Boolean ShouldExecute=false;
         [XmlElement(ElementName="Name")]
         public String Name="";
      }

      public static DummyOperationSettings FromXml(XmlDummyOperationSettings value){
         return new DummyOperationSettings(value.ShouldExecute,value.Name);
      }
     
      #endregion
   }
}

using System;
using System.Collections.Generic;

namespace FlashMe.User_Interface
{
   public class PortNameComparer:IComparer<string>
   {
      private Int32 GetNumber(string value)
      {
         Int32 number=0;

         for(Int32 index=0;index<value.Length;index++)
            if(Char.IsDigit(value[index]))
            {
               number=Int32.Parse(value.Substring(index));
               break;
            }

         return number;
      }

      /// <summary>
      /// Compares the port numbers, then the whole names ignoring case, so "COM2" sorts before "COM10".
      /// </summary>
      public Int32 Compare(string x,string y)
      {
         Int32 result=GetNumber(x).CompareTo(GetNumber(y));
         return result!=0?result:String.Compare(x, y, StringComparison.OrdinalIgnoreCase);
      }
   }
}

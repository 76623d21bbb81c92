/*
 * Carries one matched class's full type name plus its ShortName and Description texts, filled in
 * by AssemblyFinder.
 */
using System;

namespace GarreLix.Assemblies
{
      [Serializable]
      public class TypeInfomation
      {
    
          private string _type;

          public string TypeName
          {
              get { return _type; }
              set { _type = value; }
          }


          /// <summary>
          /// Stays empty when AssemblyFinder cannot read the class's ShortName.
          /// </summary>
          private string _short = "";

          public string ShortDescr
          {
              get { return _short; }
              set { _short = value;}
          }

          public String LongDescr = "";
      }
}

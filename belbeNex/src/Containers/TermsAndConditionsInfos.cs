/*
 * Holds whether terms and conditions were accepted and the URL of the terms.
 */
using System;
using Foundation;

namespace belbeNex.Containers
{
  /// <summary>
  /// Preserve keeps all members from being stripped by the linker.
  /// </summary>
  [Preserve(AllMembers = true)]
  public class TermsAndConditionsInfos
  {
    
    public Boolean IsAccepted
    {
      get;
      set;
    }

    public String TermsUrl
    {
      get;
      set;
    }


  }
}

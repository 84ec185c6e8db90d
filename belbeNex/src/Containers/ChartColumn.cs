/*
 * Describes one chart column by type, name and role strings.
 */
using System;

namespace belbeNex.Containers
{
  public class ChartColumn
  {
    public String Type
    {
      get;
      set;
    }
    public String Name
    {
      get;
      set;
    }

    public String Role
    {
      get;
      set;
    }


  }
}

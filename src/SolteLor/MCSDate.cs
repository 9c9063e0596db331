using System;

namespace SolteLor
{
  public class MCSDate
  {
    private MCSDateImpl _impl;
    
    public MCSDate(MCSDateImpl impl)
    {
      _impl = impl;
    }
    
    public bool IsComplete
    {
      get { return _impl.IsComplete; }
    }

    public int Day
    {
      get { return _impl.Day; }
    }

    public int Month
    {
      get { return _impl.Month; }
    }

    public int Year
    {
      get { return _impl.Year; }
    }

    public MCSDateImpl GetImpl()
    {
      return _impl;
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException when Year, Month and Day do not form a real date, e.g.
    /// Month 0 or 31 February. ToString inherits this for complete dates.
    /// </summary>
    public DateTime ToDateTime()
    {
      return new DateTime(Year, Month, Day);
    }

    public override string ToString()
    {
      // Complete dates are formatted with the current culture and include a midnight time part.
      if (!IsComplete)
        return string.Format("{0:D4}-{1:D2}-{2:D2}", Year, Month, Day);
      return ToDateTime().ToString();
    }
  }
}

/*
 * Edits filter state that FillFrom copies in from a FilterObject and FillTo writes back;
 * ITraceModel holds one model for filtering and another for finding.
 */
using System.Collections.Generic;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWave.Xml.Application;
namespace ZWaveZniffer.Interfaces
{
  public interface IFilterModel
  {
    IList<SelectableItem<HeaderFilter>> HeaderFilters { get; set; }
    IList<SelectableItem<SpeedFilter>> SpeedFilters { get; set; }
    bool IsPopupOpen { get; set; }
    string Name { get; set; }
    void FillFrom(FilterObject filterObject);
    /// <summary>
    /// Unlike FillFrom, writing back also needs a ZWaveDefinition.
    /// </summary>
    void FillTo(FilterObject filterObject, ZWaveDefinition zWaveDefinition);
  }
}

/*
 * Adds a serializable Active flag, on by default, to tool settings. EvtToolActive is raised only
 * when an assignment changes the value.
 */
using System;



namespace Branelor.CMOS.Base
{ 
  [Serializable]
  public abstract class SettingsToolBase : SettingsBase
  {
    public event Action EvtToolActive;

    /// <summary>
    /// Tool settings.
    /// </summary>
    public bool Active
    {
      get
      {
        return active;
      }
      set
      {
        bool changed = (active == value) ? false : true;
        active = value;
        if (changed)
        {
          EvtToolActive?.Invoke();
        }
      }
    }
    private bool active = true;
  }
}

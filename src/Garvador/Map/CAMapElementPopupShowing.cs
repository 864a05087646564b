/*
 * Supplies header and description text to the base hint class. Hints are suppressed while the map
 * game is paused unless forceShow is set. With getLocaleOnStart, both strings are treated as keys
 * and replaced by their localized text at Start.
 */
using System;
using UnityEngine;
using Garvador.System;

namespace Garvador.Map{
  public class CAMapElementPopupShowing : AHintable
  {
    public string header;
    public string description;
    public bool getLocaleOnStart = false;
    public bool forceShow = false;

    /// <summary>
    /// Set by the map element to return itself when hovered.
    /// </summary>
    public Func<object> onHover; 

    public override bool shouldHint{
      get{return forceShow||!CAMapGame.me.bPause;}
    }

    protected override string GetHintDesc(){
      return description;
    }

    protected override string GetHintHeader(){
      return header;
    }

    protected override void Start() {
      base.Start();
      if (getLocaleOnStart) {
        if (!ArrayUtils.IsNullOrEmpty(header))
        {
          header = LocKit.Get(header, false).text;
        }
        if (!ArrayUtils.IsNullOrEmpty(description))
        {
          description = LocKit.Get(description, false).text;
        }
      }
    }
  }
}

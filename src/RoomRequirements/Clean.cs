/*
 * Room requirement met only by rooms whose dirtiness is exactly zero; any dirt at all fails it,
 * and non-hotel rooms are judged too.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

  public class Clean : Base {

    public override IEnumerable<OccupiableRoom> Query(IEnumerable<OccupiableRoom> rooms) {
      var query = from r in rooms
          where r.dirtiness == 0
          select r;
      return query;
    }

    public override string TooltipTitle
    {
        get { return Utils.Localize("Tooltip_Clean"); }
    }
		
  }
}

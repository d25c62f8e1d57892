using UnityEngine;
using UnityEngine.EventSystems;

namespace MissionMoon {
public sealed class HoldControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {
    public PlayerInputController input;
    public int direction;
    public bool jump;
    public bool descend;
    /// <summary>
    /// Press priority: descend first, then jump, otherwise the direction, each tracked by pointer
    /// id.
    /// </summary>
    public void OnPointerDown(PointerEventData e){ if(!input)return;if(descend)input.HoldDown(e.pointerId,true);else if(jump)input.HoldJump(e.pointerId,true);else input.Hold(direction,e.pointerId,true); }
    /// <summary>
    /// On release every set flag is released, and the direction only when it is nonzero.
    /// </summary>
    public void OnPointerUp(PointerEventData e){ if(input&&jump)input.HoldJump(e.pointerId,false);if(input&&descend)input.HoldDown(e.pointerId,false);if(input&&direction!=0)input.Hold(direction,e.pointerId,false); }
    /// <summary>
    /// Dragging off the control counts as a release.
    /// </summary>
    public void OnPointerExit(PointerEventData e){ OnPointerUp(e); }
    /// <summary>
    /// Disabling clears every hold in the controller so none stay stuck.
    /// </summary>
    void OnDisable(){ if(input)input.Clear(); }
}
}

// Stand-in for Unity's scripting API: the Input System devices the scripts read, driven by the host (Press/Release/Set).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls {
   public class AxisControl {
      float current;
      public float ReadValue() => current;
      /// <summary>
      /// Set writes the value straight into the control; Input System controls have no such method
      /// and read from device state.
      /// </summary>
      public void Set(float value) { float old = current; current = value; Changed(old); }
      internal virtual void Changed(float old) { }
   }

   public class ButtonControl : AxisControl {
      const float PressPoint = 0.5f;
      int pressedFrame = -1;
      public bool isPressed => ReadValue() >= PressPoint;
      public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
      public void Press() => Set(1f);
      public void Release() => Set(0f);
      internal override void Changed(float old) { if (old < PressPoint && isPressed) pressedFrame = Time.frameCount + 1; }
   }

   public class KeyControl : ButtonControl { }

   public class Vector2Control {
      public AxisControl x { get; } = new AxisControl();
      public AxisControl y { get; } = new AxisControl();
   }

   public class StickControl : Vector2Control { }

   public class DpadControl : Vector2Control { }
}

namespace UnityEngine.InputSystem {
   public class InputDevice { }

   public class Keyboard : InputDevice {
      /// <summary>
      /// Unity's setter is private; here any code can assign it.
      /// </summary>
      public static Keyboard current { get; set; }
      public KeyControl aKey { get; } = new KeyControl();
      public KeyControl dKey { get; } = new KeyControl();
      public KeyControl escapeKey { get; } = new KeyControl();
      public KeyControl hKey { get; } = new KeyControl();
      public KeyControl mKey { get; } = new KeyControl();
      public KeyControl spaceKey { get; } = new KeyControl();
   }

   public class Gamepad : InputDevice {
      public static Gamepad current { get; set; }
      public ButtonControl buttonSouth { get; } = new ButtonControl();
      public DpadControl dpad { get; } = new DpadControl();
      public StickControl leftStick { get; } = new StickControl();
   }
}

namespace UnityEngine.InputSystem.UI {
   public class InputSystemUIInputModule : MonoBehaviour { }
}

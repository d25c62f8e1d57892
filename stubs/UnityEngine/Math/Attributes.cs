// Stand-in for Unity's scripting API (UnityEngine): the attributes the scripts place on their types and members.
using System;

namespace UnityEngine {
   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public abstract class PropertyAttribute : Attribute { }

   [AttributeUsage(AttributeTargets.Class, Inherited = false)]
   public sealed class CreateAssetMenuAttribute : Attribute {
      public string menuName { get; set; }
   }

   [AttributeUsage(AttributeTargets.Class)]
   public sealed class DefaultExecutionOrder : Attribute {
      public DefaultExecutionOrder(int order) { this.order = order; }
      public int order { get; }
   }

   [AttributeUsage(AttributeTargets.Class, Inherited = false)]
   public sealed class DisallowMultipleComponent : Attribute { }

   [AttributeUsage(AttributeTargets.Class)]
   public sealed class ExecuteAlways : Attribute { }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public sealed class RequireComponent : Attribute {
      internal readonly Type m_Type0;
      internal readonly Type m_Type1;

      public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
      public RequireComponent(Type requiredComponent, Type requiredComponent2) {
         m_Type0 = requiredComponent; m_Type1 = requiredComponent2;
      }
   }

   public enum RuntimeInitializeLoadType {
      BeforeSceneLoad = 1,
      SubsystemRegistration = 4
   }

   [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
   public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
      public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
      public RuntimeInitializeLoadType loadType { get; }
   }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class SerializeField : Attribute { }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class HideInInspector : Attribute { }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
   public class HeaderAttribute : PropertyAttribute {
      /// <summary>
      /// The header text is dropped here; Unity's HeaderAttribute keeps it in a public header
      /// field, and Tooltip, InspectorName, Min, Range and TextArea below likewise keep their
      /// arguments in Unity, so none of them can be read back from this stub.
      /// </summary>
      public HeaderAttribute(string header) { }
   }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public class TooltipAttribute : PropertyAttribute {
      public TooltipAttribute(string tooltip) { }
   }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public sealed class InspectorNameAttribute : PropertyAttribute {
      public InspectorNameAttribute(string displayName) { }
   }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public sealed class MinAttribute : PropertyAttribute {
      public MinAttribute(float min) { }
   }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public sealed class RangeAttribute : PropertyAttribute {
      public RangeAttribute(float min, float max) { }
   }

   [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
   public sealed class TextAreaAttribute : PropertyAttribute {
      public TextAreaAttribute() { }
      public TextAreaAttribute(int minLines, int maxLines) { }
   }
}

namespace UnityEngine.Scripting.APIUpdating {
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
      | AttributeTargets.Interface | AttributeTargets.Delegate)]
   public class MovedFromAttribute : Attribute {
      public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace = null, string sourceAssembly = null,
            string sourceClassName = null) { }
   }
}

namespace UnityEngine.Serialization {
   [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
   public class FormerlySerializedAsAttribute : Attribute {
      /// <summary>
      /// The old name is dropped; Unity's attribute exposes it through oldName.
      /// </summary>
      public FormerlySerializedAsAttribute(string oldName) { }
   }
}

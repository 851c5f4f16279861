using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser {

/// <summary>
/// Add this attribute to a field of the flags enum to show a drop down multi-select for it in the inspector.
/// </summary>
public class FlagsFieldAttribute : PropertyAttribute {}
}

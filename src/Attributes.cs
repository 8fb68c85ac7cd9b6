using UnityEngine;

/// <summary>Shows a field greyed out in the inspector; no effect at run time.</summary>
public class ReadOnlyAttribute : PropertyAttribute {
}

/// <summary>Shows an enum field as a set of flags in the inspector; no effect at run time.</summary>
public class EnumFlagsAttribute : PropertyAttribute {
}

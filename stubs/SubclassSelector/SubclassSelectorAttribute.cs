// Stand-in for the SubclassSelector package's [SubclassSelector] attribute (an inspector aid, no runtime effect).
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SubclassSelectorAttribute : Attribute { }

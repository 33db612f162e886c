/*
 * Assembly-level marker attribute whose uses are kept only when the Fody compilation symbol is
 * defined.
 */
using System;
using System.Diagnostics;

[AttributeUsage(AttributeTargets.Assembly)]
[Conditional("Fody")]
internal class ProcessedByFody : Attribute
{
    internal const string FodyVersion = "2.0.0";
    internal const string Costura = "1.6.2.0";
}

/*
 * Empty RefineryUI subclass marked obsolete; it adds no members of its own.
 */
using System;
using UnityEngine;

[Obsolete]
public class ToolRefineryUI : RefineryUI
{
}

/// <summary>
/// Empty subclass of RefineryUI, marked obsolete, adding no members of its own.
/// </summary>
[System.Obsolete]
public class ArmorRefineryUI : RefineryUI
{

}

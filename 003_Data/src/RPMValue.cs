using System;

/// <summary>
/// One entry of RPMData's inspector list. Nothing reads its contents yet.
/// </summary>
[Serializable]
public class RPMValue
{
}

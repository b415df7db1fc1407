/*
 * Obsolete subclass that adds nothing, so it behaves exactly as RefineryUI.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[Obsolete]
public class MountableRefineryUI : RefineryUI
{
}

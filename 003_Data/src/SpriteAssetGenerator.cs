#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using CodeBase.UI.ProcessStates;

public class SpriteAssetGenerator : MonoBehaviour
{
}

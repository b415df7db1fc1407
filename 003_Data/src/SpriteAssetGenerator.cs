#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;


public class SpriteAssetGenerator : MonoBehaviour
{
}

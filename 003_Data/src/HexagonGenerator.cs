/*
 * A component with no fields or methods, so it adds no behavior.
 */
using UnityEngine;

public class HexagonGenerator : MonoBehaviour
{
}

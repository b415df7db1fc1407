/*
 * Asset holding an inspector-edited array of RPMValue entries, exposed through a getter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RPMData", menuName = "Data/UI/RPMData", order = 1)]
public class RPMData : ScriptableObject
{
    [SerializeField] private RPMValue[] rpmValues;

    public RPMValue[] RpmValues => rpmValues;
}

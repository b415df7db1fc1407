/*
 * Gives a UI button a parameterless press handler whose body runs nothing.
 */
using UnityEngine;

public class SupportButton : MonoBehaviour
{
    public void SupportButtonPress()
    {
   
    }
}

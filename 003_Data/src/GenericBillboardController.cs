/*
 * A concrete billboard controller that adds nothing to the base behavior.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class GenericBillboardController : BillboardController
{
}

/// <summary>
/// A PopUp subclass that adds no members of its own.
/// </summary>
public class MultipleDevicePopUp : PopUp
{
}

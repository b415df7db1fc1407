/*
 * Subclass of I2BasePersistentStorage that adds no members of its own.
 */
namespace I2.Loc
{
    public class I2CustomPersistentStorage : I2BasePersistentStorage
    {
    }
}

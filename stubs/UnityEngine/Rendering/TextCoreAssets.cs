// Stand-in for UnityEngine.TextCore.Text.TextAsset, FontAsset and SpriteAsset (engine text core): the asset types that text assets derive from; they hold nothing of their own.
namespace UnityEngine.TextCore.Text
{
    public abstract class TextAsset : ScriptableObject
    {
    }

    public class FontAsset : TextAsset
    {
    }

    public class SpriteAsset : TextAsset
    {
    }
}

/// <summary>
/// Holds six fixed web addresses for store and community pages as static readonly strings, so any
/// code can read them without creating an instance.
/// </summary>
public static class ExternalLinks
{
    public static readonly string Steam = "https://store.steampowered.com/app/0000000/Example_Game/";
    public static readonly string Discord = "https://discord.gg/examplegame";
    public static readonly string Reddit = "https://www.reddit.com/r/ExampleGame/";
    public static readonly string Twitter = "https://twitter.com/ExampleStudio";
    public static readonly string Facebook = "https://www.facebook.com/examplestudio/";
    public static readonly string Instagram = "https://www.instagram.com/example_studio/";
}

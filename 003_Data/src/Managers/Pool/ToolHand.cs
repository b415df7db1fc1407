namespace Managers.Pool
{
    /// <summary>
    /// The hands a pooled tool can be attached to, as compared against ToolData.Hand.
    /// </summary>
    public static class ToolHand
    {
        public const Hand Left = Hand.Left;
        public const Hand Right = Hand.Right;
    }
}

namespace Pawns.Player
{
    /// <summary>
    /// Controller vibration of one player, made by the player when it is initialised with its input
    /// user.
    /// </summary>
    public class PlayerRumble
    {
        private readonly global::Player _player;

        public PlayerRumble(global::Player player)
        {
            _player = player;
        }
    }
}

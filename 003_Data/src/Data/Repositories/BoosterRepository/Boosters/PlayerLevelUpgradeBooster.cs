namespace Data.Repositories.BoosterRepository.Boosters
{
	/// <summary>
	/// A booster offered on level-up together with the player level that offered it. An entry
	/// without a booster (the default value) counts as empty and equals null, which is how the
	/// player save filters out boosters it can no longer resolve.
	/// </summary>
	public readonly struct PlayerLevelUpgradeBooster
	{
		public int Level { get; }
		public BoosterRecord Booster { get; }

		public PlayerLevelUpgradeBooster(int level, BoosterRecord booster)
		{
			Level = level;
			Booster = booster;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return Booster == null;

			return obj is PlayerLevelUpgradeBooster other && other.Level == Level && other.Booster == Booster;
		}

		public override int GetHashCode()
		{
			return Booster == null ? Level : (Level * 397) ^ Booster.GetHashCode();
		}
	}
}

namespace Garvador
{
	/// <summary>
	/// Tutorial stage, saved as a number in SaveTutorialData.progress. Stages are compared with
	/// &lt;= and the save tag uses progress - 1, so the order must stay as it is.
	/// </summary>
	public enum ETutorialProgress
	{
		FirstBattle = 0,
		FirstRoom,
		TwoBattle,
		TwoRoom,
		ThreeRoom,
		ThreeBattle,
		FourRoom
	}
}

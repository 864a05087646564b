namespace Garvador
{
	/// <summary>
	/// Tutorial stage, saved as a number in SaveTutorialData.progress. A won battle sets the room's
	/// stage in memory (TwoRoom, FourRoom), and TutorialGameMenuManager.Init takes the first block
	/// whose &lt;= bound it meets, so TwoRoom sorts before TwoBattle and FourRoom before ThreeRoom.
	/// </summary>
	public enum ETutorialProgress
	{
		FirstBattle = 0,
		FirstRoom,
		TwoRoom,
		TwoBattle,
		ThreeBattle,
		FourRoom,
		ThreeRoom
	}
}

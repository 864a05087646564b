/*
 * Buff action stored under the "buffEnemies" key, using BuffEvent's editing unchanged.
 */
namespace EventEditor
{
	public class BuffEnemiesEvent : BuffEvent
	{
		protected override string eventName { get { return "buffEnemies"; } }
	}
	
}

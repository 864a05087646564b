/*
 * Buff action stored under the "buffIratus" key, using BuffEvent's editing unchanged.
 */
namespace EventEditor
{
	public class BuffIratusEvent : BuffEvent
	{
		protected override string eventName { get { return "buffIratus"; } }
	}
	
}

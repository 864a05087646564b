/*
 * Buff action stored under the "buffParty" key, using BuffEvent's editing unchanged.
 */
namespace EventEditor
{
	public class BuffPartyEvent : BuffEvent
	{
		protected override string eventName { get { return "buffParty"; } }
	}
	
	
}

/*
 * Checks that two handlers registered on Escape run only after the key is released, and that the
 * later one alone runs.
 */
using Garvador;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InputHandlerTests : EngineTest
	{
		[Fact]
		public void GlobalTicksKeyBindingsOnKeyUpAndTheLatestTemporaryOneWins()
		{
			// GLOBAL's ticking drives the bindings.
			new GameObject("GLOBAL").AddComponent<GLOBAL>();
			int first = 0, second = 0;
			InputHandler.Instance.RegisterEvent(KeyCode.Escape, () => first++);
			InputHandler.Instance.RegisterEvent(KeyCode.Escape, () => second++);

			Input.PressKey(KeyCode.Escape);
			EngineLoop.Frame();
			// A key that is only pressed fires nothing yet.
			Assert.Equal(0, second);
			Input.ReleaseKey(KeyCode.Escape);
			EngineLoop.Frame();

			Assert.Equal((0, 1), (first, second));
			InputHandler.Instance.UnregisterEvent(KeyCode.Escape, null, false);
		}
	}
}

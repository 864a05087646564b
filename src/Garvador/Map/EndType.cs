namespace Garvador.Map
{
    /// <summary>
    /// Battle results as GameData.battleResultToMap stores them after a battle started from the
    /// map (1 while it runs). hesmiDefeat is the win and picks the event's win sub event,
    /// hesmiRetreat the loss and its lose sub event.
    /// </summary>
    public enum EndType
    {
        hesmiDefeat = 2,
        hesmiRetreat = 3
    }
}

namespace Ellemex.License
{
    /// <summary>
    /// Applications the suite looks up. The number is the last registry subkey that
    /// SolutionExplorer.getAppPath reads, so it must not change.
    /// </summary>
    public enum EllemexApplicationId
    {
        KwikMedia = 1,
        NMLPlayer = 2,
    }
}

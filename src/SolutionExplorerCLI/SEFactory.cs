namespace SolutionExplorerCLI
{
    public static class SEFactory
    {
        /// <summary>
        /// Every application is looked up by the same registry-backed explorer.
        /// </summary>
        public static SolutionExplorer CreateSolutionExplorerInstance(int applicationId)
        {
            return new SolutionExplorer();
        }
    }
}

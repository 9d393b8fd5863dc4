namespace Utilities.Generation
{
    /// <summary>
    /// Registry keys and shell identity of one generation of the suite.
    /// </summary>
    public abstract class GenerationStrategy
    {
        public const string REGISTER_KEY_LANGUAGE = "Language";

        protected GenerationStrategy()
        {
            OverrideProperties();
        }

        public abstract uint GenerationNumber { get; }
        public abstract string LanguageKeyInRegister { get; }
        public abstract string SoftwareKeyInRegister { get; }
        public abstract string AppUserModelID { get; }

        protected abstract void OverrideProperties();
    }
}

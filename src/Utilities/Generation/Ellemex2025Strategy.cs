/*
 * Supplies fixed values for generation 2025: its number, registry key paths and app user model ID,
 * and overrides no other properties.
 */
namespace Utilities.Generation
{
    public class Ellemex2025Strategy : GenerationStrategy
    {
        public override uint GenerationNumber => 2025;
        /// <summary>
        /// Uses the REGISTER_KEY_LANGUAGE constant rather than a path written in this class.
        /// </summary>
        public override string LanguageKeyInRegister => REGISTER_KEY_LANGUAGE;
        public override string SoftwareKeyInRegister => @"Software\Ellemex\Ellemex 2025\Ellemex BackItUp";
        public override string AppUserModelID => "Ellemex.Suite.BackItUp2024320";
        protected override void OverrideProperties() { }
    }
}

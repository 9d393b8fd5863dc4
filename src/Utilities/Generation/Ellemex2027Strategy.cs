/*
 * Supplies fixed generation 2027 values to the GenerationStrategy base: a generation number,
 * registry key paths and an application user model ID.
 */
using System;

namespace Utilities.Generation
{
  public class Ellemex2027Strategy : GenerationStrategy
  {
    public override UInt32 GenerationNumber { get { return (2027u); } }


    public override string LanguageKeyInRegister { get { return REGISTER_KEY_LANGUAGE; } }


    public override string SoftwareKeyInRegister { get { return (@"Software\Ellemex\Ellemex 2027\Ellemex BackItUp"); } }


    public override String AppUserModelID { get { return ("Ellemex.Suite.BackItUp2026360"); } }


    /// <summary>
    /// Empty, so this generation changes nothing further.
    /// </summary>
    protected override void OverrideProperties()
    {
    }
  }
}

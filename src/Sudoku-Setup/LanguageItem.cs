/*
 * Holds one selectable language: a code, a flag code and a display name, which only the
 * constructor sets.
 */
namespace ElsaTec.Installer
{
    public class LanguageItem
    {
        public string Code { get; private set; }
        public string FlagCode { get; private set; }
        public string DisplayName { get; private set; }

        public LanguageItem(string code, string flagCode, string displayName)
        {
            Code = code;
            FlagCode = flagCode;
            DisplayName = displayName;
        }
    }
}

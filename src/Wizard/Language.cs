namespace NeoBootstrapperApp.Wizard
{
    /// <summary>
    /// One entry of the install language ComboBox: the name it shows and the code Burn receives.
    /// </summary>
    public class Language
    {
        public Language(string displayName, string languageCode)
        {
            DisplayName = displayName;
            LanguageCode = languageCode;
        }

        public string DisplayName { get; private set; }

        public string LanguageCode { get; private set; }
    }
}

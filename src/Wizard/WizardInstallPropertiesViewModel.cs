/*
 * Backs the wizard page where the install folder and language are chosen, moving values between
 * the bootstrapper engine's string variables and bindable properties. LoadDefaultProperties reads
 * the engine's formatted product folder and its language code, then selects the matching list
 * entry; ApplyProperties writes changes back. SelectedLanguageItem forwards its code into
 * SelectedLanguage. Every InstallPath change is also pushed to the shared
 * NeoBootstrapperApplication.NeoInstallFolder through the dispatcher.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Input;

    using NeoBootstrapperApp.Localization;
    using NeoBootstrapperApp.Services;

    public class WizardInstallPropertiesViewModel : WizardViewModel
    {
        private string m_InstallPath;
        private string m_SelectedLanguage;
        private Language m_SelectedLanguageItem;

        private readonly RelayCommand m_BrowseFolderCommand;

        public WizardInstallPropertiesViewModel(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication ba)
            : base(ba)
        {
            this.m_BrowseFolderCommand = new RelayCommand(_ => this.OnBrowseFolderCommand());
            // Each instance builds its own language list, which callers cannot add to or remove
            // from.
            this.SelectableLanguages = GetSelectableLanguagesCollection();
        }

        #region Public Methods

        /// <summary>
        /// Gets default properties from State engine
        /// </summary>
        public void LoadDefaultProperties()
        {
            // FormatString expands variable references in the stored value, and an absent variable
            // yields an empty path. Assigning InstallPath here also updates NeoInstallFolder.
            this.InstallPath = this.BootstrapperApp.Engine.StringVariables.Contains(NeoBootstrapperApplication.BurnBundleProductFolder) ? this.BootstrapperApp.Engine.FormatString(this.BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleProductFolder]) : string.Empty;
            // The code is taken raw, without formatting. If it matches no list entry,
            // FirstOrDefault returns null, which the item setter ignores, so no item is selected.
            this.SelectedLanguage = this.BootstrapperApp.Engine.StringVariables.Contains(NeoBootstrapperApplication.BurnBundleChosenLanguage) ? this.BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleChosenLanguage] : string.Empty;
            // Pre-populate the ComboBox Selected item
            if (!string.IsNullOrEmpty(this.SelectedLanguage)) this.SelectedLanguageItem = this.SelectableLanguages.FirstOrDefault(x => x.LanguageCode == this.SelectedLanguage);
        }

        /// <summary>
        /// Applies current properties to State engine
        /// </summary>
        public void ApplyProperties()
        {
            // Update the product folder variable in the State engine
            if (this.BootstrapperApp.Engine.StringVariables.Contains(NeoBootstrapperApplication.BurnBundleProductFolder) && this.InstallPath != this.BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleProductFolder])
            {
                // Reached only when the engine already defines the variable and its raw value
                // differs from InstallPath; no new variable is created. Because
                // LoadDefaultProperties stored the formatted value, a raw value holding variable
                // references compares unequal and is replaced by its expanded form.
                this.BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleProductFolder] = this.InstallPath;
                // Also update the local variable
                NeoBootstrapperApplication.NeoInstallFolder = this.InstallPath;
            }

            // Update the chosen language variable in the State engine
            if (this.SelectedLanguageItem != null)
            {
                // The item only gates this write; the string written is SelectedLanguage, which
                // the item setter keeps in step. Again, only an existing variable is updated.
                if (this.BootstrapperApp.Engine.StringVariables.Contains(NeoBootstrapperApplication.BurnBundleChosenLanguage)) this.BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleChosenLanguage] = this.SelectedLanguage;
            }
        }

        #endregion

        #region Properties

        public ICommand BrowseFolderCommand
        {
            get
            {
                return this.m_BrowseFolderCommand;
            }
        }

        public ReadOnlyObservableCollection<Language> SelectableLanguages { get; private set; }

        public Language SelectedLanguageItem
        {
            get
            {
                return this.m_SelectedLanguageItem;
            }

            set
            {
                // A null value is ignored, so clearing the selection keeps both the previous item
                // and its code.
                if (value != null)
                {
                    this.m_SelectedLanguageItem = value;
                    this.OnPropertyChanged("SelectedLanguageItem");

                    // Forward to the simple string type property
                    this.SelectedLanguage = this.m_SelectedLanguageItem.LanguageCode;
                }
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return this.m_SelectedLanguage;
            }

            set
            {
                this.m_SelectedLanguage = value;
                this.OnPropertyChanged("SelectedLanguage");
            }
        }

        public string InstallPath
        {
            get
            {
                return this.m_InstallPath;
            }

            set
            {
                this.m_InstallPath = value;
                this.OnPropertyChanged("InstallPath");
                // Runs on every assignment, from the engine, the folder dialog or the view, so the
                // shared install folder follows each change.
                this.UpdateInstallPath(this.m_InstallPath); // Notify other controls
            }
        }

        private int m_LanguageSelectedIndex;
        public int LanguageSelectedIndex
        {
            get
            {
                return this.m_LanguageSelectedIndex;
            }

            set
            {
                this.m_LanguageSelectedIndex = value;
                this.OnPropertyChanged("LanguageSelectedIndex");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each entry pairs a localized display name with the code compared against the engine's
        /// chosen-language variable.
        /// </summary>
        private static ReadOnlyObservableCollection<Language> GetSelectableLanguagesCollection()
        {
            // The languages offered for selection: (en)(fr)(de)(es)(it)(zh-Hans)(zh-Hant)(pt-BR).
            var available = new ObservableCollection<Language>
                                {
                                    new Language(ApplicationTexts.LangSelectItem_English, "en"),
                                    new Language(ApplicationTexts.LangSelectItem_French, "fr"),
                                    new Language(ApplicationTexts.LangSelectItem_German, "de"),
                                    new Language(ApplicationTexts.LangSelectItem_Spanish, "es"),
                                    new Language(ApplicationTexts.LangSelectItem_Italian, "it"),
                                    new Language(ApplicationTexts.LangSelectItem_SimplifiedChinese, "zh-Hans"),
                                    new Language(ApplicationTexts.LangSelectItem_TraditionalChinese, "zh-Hant"),
                                    new Language(ApplicationTexts.LangSelectItem_PortugueseBrazil, "pt-BR")
                                };

            return new ReadOnlyObservableCollection<Language>(available);
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// When the user clicks on the Folder browsing button in the wizard's install page
        /// </summary>
        private void OnBrowseFolderCommand()
        {
            var folderBrowser = new FolderBrowserHelper();
            // The dialog is shown through the registered folder-dialog service, which receives the
            // helper. SelectedPath is read only after an OK result, so cancelling leaves
            // InstallPath unchanged.
            var result = GetService<IFolderBrowserDialogService>().ShowDialog(folderBrowser);

            if (result == DialogResult.OK)
            {
                this.InstallPath = folderBrowser.SelectedPath;
            }
        }

        #endregion

        #region Helpers

        private void UpdateInstallPath(string path)
        {
            // Invoke runs the assignment on the dispatcher's thread and waits for it, so the
            // shared folder is updated before the InstallPath setter returns.
            NeoBootstrapperApplication.Dispatcher.Invoke(new System.Action(() => NeoBootstrapperApplication.NeoInstallFolder = path));
        }

        #endregion
    }
}

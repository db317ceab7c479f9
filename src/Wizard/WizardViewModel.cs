/*
 * Base class for wizard step view models. It holds the bootstrapper application, exposed to
 * subclasses as BootstrapperApp, and an observable list of command view models for the step, with
 * property-change support from NotifyPropertyChangedBase.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NeoBootstrapperApp.Wizard
{
    public abstract class WizardViewModel : NotifyPropertyChangedBase
    {
        private readonly BootstrapperApplication m_BootstrapperApp;

        protected WizardViewModel(BootstrapperApplication bootstrapperApplication,
            IEnumerable<WizardCommandViewModel> commands = null)
        {
            m_BootstrapperApp = bootstrapperApplication;

            // The given commands are copied into a new collection, and null gives an empty one.
            WizardCommands = commands != null
                                 ? new ObservableCollection<WizardCommandViewModel>(commands)
                                 : new ObservableCollection<WizardCommandViewModel>();
        }

        protected WizardViewModel()
        {
            // BootstrapperApp stays null with this constructor, so subclasses that use it cannot
            // hook engine events.
            WizardCommands = new ObservableCollection<WizardCommandViewModel>();
        }

        public ObservableCollection<WizardCommandViewModel> WizardCommands { get; private set; }

        protected BootstrapperApplication BootstrapperApp
        {
            get
            {
                return m_BootstrapperApp;
            }
        }
    }
}

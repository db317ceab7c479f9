/*
 * Holds the repair and uninstall commands handed in by its creator and exposes them unchanged for
 * the view to bind to; it adds no logic of its own.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Input;

    public class WizardRepairUninstallViewModel : WizardViewModel
    {
        private readonly ICommand m_UninstallCommand;
        private readonly ICommand m_RepairCommand;

        public WizardRepairUninstallViewModel(ICommand repairCommand, ICommand uninstallCommand)
        {
            this.m_RepairCommand = repairCommand;
            this.m_UninstallCommand = uninstallCommand;
        }

        #region Properties

        public ICommand RepairCommand
        {
            get { return this.m_RepairCommand; }
        }

        public ICommand UninstallCommand
        {
            get { return this.m_UninstallCommand; }
        }

        #endregion
    }
}

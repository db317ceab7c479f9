/*
 * Exposes the bundle name and version, read once from Burn's WixBundleName and WixBundleVersion
 * variables, as bindable properties for the header. Each setter stores the value and raises a
 * change notification under the property's name.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Util;

namespace NeoBootstrapperApp.Wizard
{
    public class BrandHeaderViewModel : NotifyPropertyChangedBase
    {
        private string m_BundleName;
        private string m_BundleVersion;

        public BrandHeaderViewModel(BootstrapperApplication bootstrapperApplication)
        {
            // A null application or a missing variable falls back to fixed placeholder text
            // instead of throwing.
            BundleName = bootstrapperApplication != null && bootstrapperApplication.Engine.StringVariables.Contains("WixBundleName")
                             ? bootstrapperApplication.Engine.StringVariables["WixBundleName"]
                             : "Failed to get bundle name";
            BundleVersion = bootstrapperApplication != null && bootstrapperApplication.Engine.StringVariables.Contains("WixBundleVersion")
                                ? bootstrapperApplication.Engine.StringVariables["WixBundleVersion"]
                                : "Unknown version";
        }

        public string BundleName
        {
            get
            {
                return m_BundleName;
            }
            set
            {
                m_BundleName = value;
                // The string must match the property name for bindings to refresh.
                OnPropertyChanged("BundleName");
            }
        }

        public string BundleVersion
        {
            get
            {
                return m_BundleVersion;
            }
            set
            {
                m_BundleVersion = value;
                OnPropertyChanged("BundleVersion");
            }
        }
    }
}

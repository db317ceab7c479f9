/*
 * Turns the Key=Value text printed by wmic qfe get /value into QfeInfo records. Parse splits the
 * text into lines and each line at its first '='. A Caption key starts a new record appended to
 * QfeInfoCollection, and the keys that follow fill that record through ParseQfeInfo until the next
 * Caption. Records build up across parses on one instance, since nothing clears the list, and
 * LookupHotfixId then finds a record by its id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace NeoBootstrapperApp.Deployment
{
    /// <summary>
    /// Holds one installed update; its two date fields stay DateTime.MinValue when they are missing
    /// or unparseable.
    /// </summary>
    internal sealed class QfeInfo
    {
        public string Caption { get; set; }

        public string CSName { get; set; }

        public string Description { get; set; }

        public string FixComments { get; set; }

        public string HotfixId { get; set; }

        public DateTime InstallDate { get; set; }

        public string InstalledBy { get; set; }

        public DateTime InstalledOn { get; set; }

        public string Name { get; set; }

        public string ServicePackInEffect { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Builds a multi-line dump of all fields, where null text prints as empty and dates use
        /// the current culture's short "g" format.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder().Append("Caption = ").AppendLine(Caption ?? string.Empty)
                .Append("CS Name = ").AppendLine(CSName ?? string.Empty)
                .Append("Description = ").AppendLine(Description ?? string.Empty)
                .Append("Fix Comments = ").AppendLine(FixComments ?? string.Empty)
                .Append("Hotfix Id = ").AppendLine(HotfixId ?? string.Empty)
                .Append("InstallDate = ").AppendLine(InstallDate.ToString("g"))
                .Append("Installed by = ").AppendLine(InstalledBy ?? string.Empty)
                .Append("Installed on = ").AppendLine(InstalledOn.ToString("g"))
                .Append("Name = ").AppendLine(Name ?? string.Empty)
                .Append("ServicePack in effect = ").AppendLine(ServicePackInEffect ?? string.Empty)
                .Append("Status = ").AppendLine(Status ?? string.Empty)
                .ToString();
        }
    }

    public class WmicQfeParser
    {
        private List<QfeInfo> m_QfeCollection;

        public WmicQfeParser(StreamReader reader)
        {
            Parse(reader);
        }

        /// <summary>
        /// Leaves the collection empty until ParseStandardOutput is called.
        /// </summary>
        public WmicQfeParser()
        {
        }

        public void ParseStandardOutput(StreamReader reader)
        {
            Parse(reader);
        }

        internal QfeInfo LookupHotfixId(string id)
        {
            // Returns the first record whose id matches exactly, or null when none does.
            return QfeInfoCollection == null ? null : QfeInfoCollection.FirstOrDefault(x => x.HotfixId == id);
        }

        internal List<QfeInfo> QfeInfoCollection
        {
            get
            {
                // Creates the list on first access, so callers always get a list and never null.
                return m_QfeCollection ?? (m_QfeCollection = new List<QfeInfo>());
            }
            private set
            {
                m_QfeCollection = value;
            }
        }

        /// <summary>
        /// Splits at the first '=' only, so "Name=a=b" yields key "Name" and value "a=b", and a
        /// trailing '\r' is trimmed from the value.
        /// </summary>
        private static Tuple<string, string> SplitWmicInfoLine(string line)
        {
            var sepIndex = line.IndexOf('=');

            if (sepIndex < 0) return null; //empty line otherwise blow up

            string key = line.Substring(0, sepIndex);
            sepIndex++;
            // A line ending right after '=', such as "Status=", yields an empty value.
            string value = line.Length > sepIndex ? line.Substring(sepIndex).TrimEnd('\r') : string.Empty;

            return new Tuple<string, string>(key, value);
        }

        private void Parse(TextReader reader)
        {
            QfeInfo currentInfo = null;

            string standardout = reader.ReadToEnd();

            // Splitting on Environment.NewLine can leave a stray '\r' at the end of a line, which
            // SplitWmicInfoLine trims from values.
            var lines = standardout.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                Tuple<string, string> keyValue = SplitWmicInfoLine(line);


                // A Caption line both creates the record and sets its first field, while lines
                // without '=' reach ParseQfeInfo as null and are dropped.
                if (keyValue != null && keyValue.Item1 == "Caption")
                {
                    currentInfo = new QfeInfo();

                    QfeInfoCollection.Add(currentInfo);

                    currentInfo.Caption = keyValue.Item2;
                }
                else
                {
                    ParseQfeInfo(keyValue, currentInfo);
                }
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static void ParseQfeInfo(Tuple<string, string> kv, QfeInfo qfe)
        {
            if (kv == null || string.IsNullOrEmpty(kv.Item1))
                return;

            // Keys must match exactly, including "HotFixID", and unknown keys are ignored.
            switch (kv.Item1)
            {
                case "CSName":
                    qfe.CSName = kv.Item2;
                    break;
                case "Description":
                    qfe.Description = kv.Item2;
                    break;
                case "FixComments":
                    qfe.FixComments = kv.Item2;
                    break;
                case "HotFixID":
                    qfe.HotfixId = kv.Item2;
                    break;
                case "InstallDate":
                    DateTime installDate;
                    // TryParse uses the current culture, and a value it cannot read leaves the
                    // field at its default.
                    if (DateTime.TryParse(kv.Item2, out installDate))
                        qfe.InstallDate = installDate;
                    break;
                case "InstalledBy":
                    qfe.InstalledBy = kv.Item2;
                    break;
                case "InstalledOn":
                    DateTime installedOn;
                    if (DateTime.TryParse(kv.Item2, out installedOn))
                        qfe.InstalledOn = installedOn;
                    break;
                case "Name":
                    qfe.Name = kv.Item2;
                    break;
                case "ServicePackInEffect":
                    qfe.ServicePackInEffect = kv.Item2;
                    break;
                case "Status":
                    qfe.Status = kv.Item2;
                    break;
            }
        }
    }

}

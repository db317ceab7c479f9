using System.Collections.Generic;
using System.Text;

namespace NeoBootstrapperApp.Deployment
{
    /// <summary>
    /// DismFeatureInfoParser parses 
    /// dism.exe /Online /Get-FeatureInfo /FeatureName:NetFX3
    /// </summary>
    public class DismFeatureInfoParser
    {
        private Dictionary<string, string> m_Dict;

        /// <summary>
        /// Parse the dism results into a dictionary
        /// </summary>
        /// <param name="dismStandardOutput"></param>
        /// <returns></returns>
        public bool Parse(string dismStandardOutput)
        {
            m_Dict = ParseDictionary(dismStandardOutput);
            // False when no line gave a key and a value.
            return m_Dict != null && m_Dict.Count > 0;
        }

        /// <summary>
        /// Return the state text of the .net 3.5 feature
        /// </summary>
        /// <returns></returns>
        public string GetStateText()
        {
            if (m_Dict != null && m_Dict.ContainsKey("State"))
                return m_Dict["State"];

            // This fallback never equals "Enabled", so GetState reports false when the state is
            // missing.
            return "Error while trying to get state...";

        }

        /// <summary>
        /// Return the state where true is enabled, false is not enabled
        /// </summary>
        /// <returns></returns>
        public bool GetState()
        {
            // Exact, case-sensitive comparison; any other state text yields false.
            return GetStateText() == "Enabled";
        }

        /// <summary>
        /// Return the results as a key value table
        /// </summary>
        /// <returns></returns>
        public string GetKeyValueTable()
        {
            if (m_Dict == null)
                return "Dictionary is empty.";

            var sb = new StringBuilder();
            foreach (var kv in m_Dict)
            {
                sb.AppendFormat("\"{0}\" : \"{1}\"", kv.Key, kv.Value).AppendLine();
            }

            return sb.ToString();
        }

        private Dictionary<string, string> ParseDictionary(string dismResultChunk)
        {
            var dict = new Dictionary<string, string>();

            // Splitting CR and LF separately leaves empty entries in between. They contain no
            // colon and are skipped.
            var lines = dismResultChunk.Split(new[] { '\r', '\n' });
            foreach (var line in lines)
                if (line.Contains(":"))
                {
                    // Split at the first colon only, so a value such as a URL keeps its own colons.
                    var keyValue = line.Split(new[] { ':' }, 2);
                    // Lines with an empty key or value part, such as a heading that ends in a
                    // colon, are dropped.
                    if (keyValue.Length > 1 && !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]))
                    {
                        // Dictionary.Add throws if the same key appears twice in the output.
                        dict.Add(keyValue[0].Trim(), keyValue[1].Trim());
                    }
                }

            return dict;
        } 
    }
}

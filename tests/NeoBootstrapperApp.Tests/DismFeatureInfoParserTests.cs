/*
 * Checks that DismFeatureInfoParser reads DISM feature output: the state flag and text, the
 * fallback text when no state line exists, and the key/value table of its lines.
 */
using NeoBootstrapperApp.Deployment;
using Xunit;

namespace NeoBootstrapperApp.Tests
{
    public class DismFeatureInfoParserTests
    {
        /// <summary>
        /// Builds a full feature-info output with the caller's text in place of the State line; an
        /// empty string leaves the line out.
        /// </summary>
        private static string FeatureInfo(string state)
        {
            return "\r\nDeployment Image Servicing and Management tool\r\nVersion: 10.0.19041.3636\r\n\r\n" +
                   "Image Version: 10.0.19045.4291\r\n\r\nFeature Information:\r\n\r\n" +
                   "Feature Name : NetFx3\r\nDisplay Name : .NET Framework 3.5 (includes .NET 2.0 and 3.0)\r\n" +
                   "Restart Required : Possible\r\n" + state +
                   "\r\nCustom Properties:\r\n\r\nFWLink : http://go.microsoft.com/fwlink/?LinkId=296822\r\n\r\n" +
                   "The operation completed successfully.\r\n";
        }

        [Fact]
        public void StateIsTrueOnlyForEnabled()
        {
            var parser = new DismFeatureInfoParser();

            // Parse returns true for this output, and only "Enabled" makes GetState true.
            Assert.True(parser.Parse(FeatureInfo("State : Enabled\r\n")));
            Assert.True(parser.GetState());

            parser.Parse(FeatureInfo("State : Disabled with Payload Removed\r\n"));
            Assert.False(parser.GetState());
            Assert.Equal("Disabled with Payload Removed", parser.GetStateText());

            // Without a State line the state is false and a fixed error text replaces it.
            parser.Parse(FeatureInfo(string.Empty));
            Assert.False(parser.GetState());
            Assert.Equal("Error while trying to get state...", parser.GetStateText());
        }

        [Fact]
        public void KeyValueTableListsThePairsWithTheWholeUrl()
        {
            var parser = new DismFeatureInfoParser();
            parser.Parse(FeatureInfo("State : Enabled\r\n"));

            var table = parser.GetKeyValueTable();

            Assert.Contains("\"Feature Name\" : \"NetFx3\"", table);
            Assert.Contains("\"State\" : \"Enabled\"", table);
            // The value contains a colon of its own and must still come out whole.
            Assert.Contains("\"FWLink\" : \"http://go.microsoft.com/fwlink/?LinkId=296822\"", table);
            // Heading lines without a value are not listed.
            Assert.DoesNotContain("Feature Information", table);
        }
    }
}

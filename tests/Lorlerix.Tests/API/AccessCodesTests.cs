/*
 * Writes an access-code mapping file to a temporary folder and checks that AccessCodes lists
 * OceanPPP for a code only when a Lorlerix.PPP file sits beside the mapping file.
 */
using System.IO;
using Lorlerix.API;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    public class AccessCodesTests
    {
        [Fact]
        public void ServicesComeFromMappingFileAndPppMarker()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "AccessCodeMappings.xml");
                File.WriteAllText(path,
                    "<?xml version=\"1.0\"?>\n<ArrayOfAccessCodeMapping>\n" +
                    "  <AccessCodeMapping><Code>Z</Code><Services>" +
                    "<PositionService>MSS</PositionService><PositionService>OceanPPP</PositionService>" +
                    "<PositionService>HP_Q</PositionService></Services></AccessCodeMapping>\n" +
                    "</ArrayOfAccessCodeMapping>\n");

                // Without the Lorlerix.PPP marker beside the file, OceanPPP is hidden.
                AccessCodes.FilePath = path;
                // The test expects the lookup by "Zulu" to match code Z, and an unmapped 'A' to
                // give an empty result.
                Assert.Equal(new[] { PositionService.MSS, PositionService.HP_Q }, AccessCodes.LookupServices("Zulu"));
                Assert.Empty(AccessCodes.LookupServices('A'));

                File.WriteAllText(Path.Combine(dir, "Lorlerix.PPP"), "");
                // FilePath is set again after the marker is written, and the test expects the new
                // setting to see it.
                AccessCodes.FilePath = path;
                Assert.Equal(new[] { PositionService.MSS, PositionService.OceanPPP, PositionService.HP_Q }, AccessCodes.LookupServices('Z'));
            }
            finally
            {
                // Deleting recursively removes the XML and the marker even when an assertion has
                // failed.
                Directory.Delete(dir, true);
            }
        }
    }
}

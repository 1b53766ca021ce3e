/*
 * xUnit tests that run Program.Main with captured console output and also call Settings and
 * Transformer directly. Tests that call "instellingen" or write Settings.json change the settings
 * file beside the test binary, which the other tests then read. So a test that needs valid
 * settings saves them itself first. The export tests read bbc_export.xml from the test output
 * directory.
 */
using System;
using System.IO;
using Xunit;

namespace Tordeto.Finance.iRekeningen.Export.FoxBoek.Tests
{
    // One class, so the tests that write Settings.json beside the test binary never run in parallel.
    public class ExportTests
    {
        private const string ImportNamespace = "http://schaubroeck.be/boekhouding/facturatie/vordering_import/0100";
        private static readonly string sample = Path.Combine(AppContext.BaseDirectory, "bbc_export.xml");

        /// <summary>
        /// Swaps Console output for a StringWriter before calling Main, then splits the text into
        /// lines with empties removed, so a trailing newline adds no blank entry.
        /// </summary>
        private static (int exitCode, string[] lines) Run(params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            var exitCode = Program.Main(args);
            return (exitCode, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void InstellingenSavesWhatGetSettingsOrDefaultReadsBack()
        {
            Assert.Equal(0, Run("instellingen", "GEM", "0001").exitCode);
            var settings = Settings.GetSettingsOrDefault();
            Assert.Equal("GEM", settings.Toepassing);
            Assert.Equal("0001", settings.Locatie);
        }

        [Fact]
        public void InvalidSettingsJsonYieldsEmptySettingsAndExportRefuses()
        {
            // Overwriting Settings.json with broken JSON leaves settings whose Locatie is null.
            // Export must then fail in the Transformer constructor, giving exit code 1 and its
            // message.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Settings.json"), "{ niet geldig");
            Assert.Null(Settings.GetSettingsOrDefault().Locatie);
            var (exitCode, lines) = Run("export", sample, Path.GetTempFileName());
            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { "Input parameters niet correct" }, lines);
        }

        /// <summary>
        /// The rows give, in order, a blank Locatie, a Factuur nested one level deeper, an unclosed
        /// Factuur element and a blank target name; CanCreateTransformer must return false for
        /// each.
        /// </summary>
        [Theory]
        [InlineData(" ", "<a><Factuur xmlns='http://www.cipal.be/1.0/uitgaandefactuur'/></a>", "doel.xml")]
        [InlineData("0001", "<a><b><Factuur xmlns='http://www.cipal.be/1.0/uitgaandefactuur'/></b></a>", "doel.xml")]
        [InlineData("0001", "<a><Factuur xmlns='http://www.cipal.be/1.0/uitgaandefactuur'></a>", "doel.xml")]
        [InlineData("0001", "<a><Factuur xmlns='http://www.cipal.be/1.0/uitgaandefactuur'/></a>", " ")]
        public void CanCreateTransformerRefusesBadInput(string locatie, string sourceXml, string targetFileName)
        {
            var settings = new Settings { Toepassing = "GEM", Locatie = locatie };
            Assert.False(Transformer.CanCreateTransformer(settings, sourceXml, targetFileName));
        }

        [Fact]
        public void ExportWritesEveryClaimAndReportsTheEmptyName()
        {
            var target = Path.GetTempFileName();
            // Settings are saved first because another test may have left Settings.json invalid.
            Run("instellingen", "GEM", "0001");
            var (exitCode, lines) = Run("export", sample, target);
            Assert.Equal(0, exitCode);
            // The sample holds a claim with an empty name, so validation fails and names its OGM,
            // yet the export still writes the file and exits with 0.
            Assert.Equal(new[]
            {
                "Export geslaagd, fout(en) bij validatie van de export.",
                "Export bevat factuur met lege naam, vul zelf de naam in voor +++987/6543/21009+++"
            }, lines);
            var written = File.ReadAllText(target);
            Assert.Contains("toepassing=\"GEM\" locatie=\"0001\"", written);
            Assert.Contains("<Naam>Jan Peeters</Naam>", written);
            Assert.Contains("<OGM>+++123/4567/89002+++</OGM>", written);
            // Checks that the amount is written with two decimals.
            Assert.Contains("<Bedrag>40.00</Bedrag>", written);
        }

        [Fact]
        public void ValidateReportsSuccessErrorsAndMissingSchema()
        {
            // The constructor target is only "doel.xml"; Validate is given its own temporary
            // files, so it checks whatever path it receives.
            var transformer = new Transformer(new Settings { Toepassing = "GEM", Locatie = "0001" }, File.ReadAllText(sample), "doel.xml");
            string Validate(string xml)
            {
                var file = Path.GetTempFileName();
                File.WriteAllText(file, xml);
                return string.Join("\n", transformer.Validate(file));
            }
            // Builds a minimal import document in the import namespace with one Vordering, so only
            // the Bedrag value varies.
            string Import(string bedrag) =>
                $"<VorderingImport xmlns='{ImportNamespace}' toepassing='GEM' locatie='0001' tijdstip='2026-12-14T10:00:00Z'>" +
                $"<Vordering><Naam>Jan Peeters</Naam><OGM>+++123/4567/89002+++</OGM><Bedrag>{bedrag}</Bedrag></Vordering></VorderingImport>";

            Assert.Equal("Export geslaagd, geen validatie fouten.", Validate(Import("125.50")));
            // A non-numeric Bedrag must give the failure headline followed by a validation error
            // that mentions Bedrag.
            Assert.Matches("^Export geslaagd, fout\\(en\\) bij validatie van de export.\nValidation error: .*Bedrag", Validate(Import("twaalf")));
            // A root in an unknown namespace gives the same headline, followed by a missing-schema
            // warning.
            Assert.Matches("^Export geslaagd, fout\\(en\\) bij validatie van de export.\nWarning: Matching schema not found.", Validate("<Andere xmlns='urn:ander'/>"));
        }
    }
}

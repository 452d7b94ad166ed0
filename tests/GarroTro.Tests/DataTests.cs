/*
 * Exercises Datamanager's storage of sites, system and site settings, presets, library presets,
 * units, help topics and models. The constructor runs Shared.PrepareData before every test,
 * because xUnit makes a new instance for each one. Each test then works in its own site name. Many
 * checks go straight to SQL: SiteSqlCommand runs a statement, and SiteSqlCommand2 returns a single
 * value as text, as the count checks expect.
 */
using System.Linq;
using LorlaRix;
using Xunit;

namespace GarroTro.Tests
{
    public class DataTests
    {
        public DataTests()
        {
            Shared.PrepareData();
        }

        /// <summary>
        /// isez goes in unquoted, so "1" or "0" is stored as a number. Every row gets the same
        /// maker, model, keywords "stage left", RNet polling 1 and Dante polling 0.
        /// </summary>
        private static void InsertUnit(string site, string name, string mac, string ip, string isez)
        {
            Datamanager.SiteSqlCommand(site, "insert into units (name, mfr, model, keywords, enableRNetPolling, enableDantePolling, mac, ipaddr, isezdevice) values ('" + name + "', 'ELRIVEL', 'DD-RN31', 'stage left', 1, 0, '" + mac + "', '" + ip + "', " + isez + ")");
        }

        [Fact]
        public void SitesAreKeptOnceWithoutRegardToCaseSortedAndDeleted()
        {
            Datamanager.SaveSiteConfig("bravo");
            Datamanager.SaveSiteConfig("Alpha");
            // "BRAVO" after "bravo" must not add a second site, because site names are compared
            // without regard to case.
            Datamanager.SaveSiteConfig("BRAVO");
            var sites = Datamanager.GetConfigSiteNames();
            Assert.Equal(1, sites.Count(s => s.ToLower() == "bravo"));
            // The list must already be sorted alphabetically, ignoring case.
            Assert.Equal(sites.OrderBy(s => s.ToLower()).ToList(), sites);
            // "Default Site" is expected in the list even though this test never saved it.
            Assert.Contains("Default Site", sites);
            // Deleting "ALPHA" must remove the site saved as "Alpha".
            Datamanager.DeleteSiteConfig("ALPHA");
            Assert.DoesNotContain("Alpha", Datamanager.GetConfigSiteNames());
        }

        [Fact]
        public void SystemAndSiteSettingsAreSavedUpdatedAndMissingOnesAreEmpty()
        {
            Datamanager.SaveSystemSetting("MdnsPollFreq", "30");
            // A second save of the same setting replaces the value rather than adding a row.
            Datamanager.SaveSystemSetting("MdnsPollFreq", "40");
            Assert.Equal("40", Datamanager.GetSystemSetting("MdnsPollFreq"));
            // A setting that was never saved reads back as "", not null.
            Assert.Equal("", Datamanager.GetSystemSetting("NoSuchSetting"));

            Datamanager.Initialize("settings site");
            Datamanager.SaveSiteSetting("settings site", "UpdateDB", "NO");
            // The lower-case save is expected to overwrite the value read under "UpdateDB", and
            // exactly one row named "UpdateDB" must remain.
            Datamanager.SaveSiteSetting("settings site", "updatedb", "YES");
            Assert.Equal("YES", Datamanager.GetSiteSetting("settings site", "UpdateDB"));
            Assert.Equal("1", Datamanager.SiteSqlCommand2("settings site", "select count(*) from settings where name='UpdateDB'"));
            Assert.Equal("", Datamanager.GetSiteSetting("settings site", "Missing"));
        }

        [Fact]
        public void InitializeMakesTheSiteTablesWithEveryColumnTheReadersUse()
        {
            Datamanager.Initialize("columns site");
            // A second Initialize on the same site must succeed and must not add any column twice.
            Datamanager.Initialize("columns site");
            foreach (string column in new[] { "mac", "isezdevice", "deviceundo", "ipaddr", "enableDantePolling", "status" })
            {
                Assert.Equal("1", Datamanager.SiteSqlCommand2("columns site", "select count(*) from pragma_table_info('units') where name = '" + column + "'"));
            }
            Assert.Equal("1", Datamanager.SiteSqlCommand2("columns site", "select count(*) from pragma_table_info('rnetPresets') where name = 'macaddr'"));

            // An older site file whose units table already has rows.
            Datamanager.SiteSqlCommand("older site", "CREATE TABLE units (name VARCHAR(50), mfr VARCHAR(30), model VARCHAR(50), keywords VARCHAR(500), enableRNetPolling INTEGER)");
            // This site's units table lacks the newer columns and already holds a row before
            // Initialize runs.
            Datamanager.SiteSqlCommand("older site", "insert into units values ('amp-9', 'ELRIVEL', 'DD-RN31', '', 1)");
            Datamanager.Initialize("older site");
            // GetUnits keys units by upper-cased name. The added isezdevice column must hold an
            // integer, not NULL, so that the row reads as false.
            Assert.False(Datamanager.GetUnits("older site")["AMP-9"].isEzDevice);
            Assert.Equal("integer", Datamanager.SiteSqlCommand2("older site", "select typeof(isezdevice) from units"));
        }

        [Fact]
        public void PresetsAreSavedUpdatedListedByModelRenamedAndDeleted()
        {
            Datamanager.Initialize("preset site");
            Datamanager.SavePreset("preset site", "Vocal", "DD-RN31", "", "{G:0-1}");
            // Saving the same name and model again replaces the stored text.
            Datamanager.SavePreset("preset site", "Vocal", "DD-RN31", "", "{G:0-2}");
            Datamanager.SavePreset("preset site", "Band", "DD-RN42", "", "{G:0-3}");
            Assert.Equal("{G:0-2}", Datamanager.GetPreset("preset site", "Vocal", "DD-RN31"));
            // The model filter "DD-RN3" is expected to match DD-RN31 but not DD-RN42. An empty
            // filter lists every preset.
            Assert.Equal(new[] { "Vocal" }, Datamanager.AvailablePresets("preset site", "DD-RN3").Select(p => p.presetName));
            Assert.Equal(2, Datamanager.AvailablePresets("preset site", "").Count);
            Assert.Equal(new[] { "DD-RN31", "DD-RN42" }, Datamanager.GetModelNames("preset site").OrderBy(m => m));

            // Renames through the rnetPresets columns name and unittype.
            Datamanager.SiteSqlCommand("preset site", "update rnetPresets set name='Choir' where name='Vocal' and unittype='DD-RN31'");
            Assert.Equal("{G:0-2}", Datamanager.GetPreset("preset site", "Choir", "DD-RN31"));
            // The model is given in lower case here, so deleting must match the model without
            // regard to case.
            Datamanager.DeletePreset("preset site", "Choir", "dd-rn31");
            // A preset that is not there reads back as "".
            Assert.Equal("", Datamanager.GetPreset("preset site", "Choir", "DD-RN31"));
        }

        [Fact]
        public void LibraryPresetsAreSavedUpdatedListedAndDeleted()
        {
            Datamanager.SaveLibraryPreset("Lib", "DD-RN55", "", "{L:0-10}");
            Datamanager.SaveLibraryPreset("Lib", "DD-RN55", "", "{L:0-20}");
            Assert.Equal("{L:0-20}", Datamanager.GetLibraryPreset("Lib", "DD-RN55"));
            // Library presets have no site. The filter "DD-RN5" is expected to find DD-RN55.
            Assert.Single(Datamanager.LibraryPresets("DD-RN5"));
            Assert.Contains("DD-RN55", Datamanager.GetModelNamesLibrary());
            Datamanager.DeleteLibraryPreset("Lib", "DD-RN55");
            Assert.Empty(Datamanager.LibraryPresets("DD-RN55"));
        }

        [Fact]
        public void SavingANameThatPrefixesOrDiffersInCaseFromAnotherPresetSavesIt()
        {
            Datamanager.Initialize("prefix site");
            Datamanager.SavePreset("prefix site", "Vocal 2", "DD-RN31", "", "{G:0-4}");
            // Saving "Vocal" must not overwrite "Vocal 2", so names are matched whole, not as
            // prefixes.
            Datamanager.SavePreset("prefix site", "Vocal", "DD-RN31", "", "{G:0-1}");
            Assert.Equal("{G:0-1}", Datamanager.GetPreset("prefix site", "Vocal", "DD-RN31"));
            Assert.Equal("{G:0-4}", Datamanager.GetPreset("prefix site", "Vocal 2", "DD-RN31"));
            // Unlike site names, preset names keep their case: "vocal" is stored beside "Vocal"
            // without replacing it.
            Datamanager.SavePreset("prefix site", "vocal", "DD-RN31", "", "{G:0-3}");
            Assert.Equal("{G:0-3}", Datamanager.GetPreset("prefix site", "vocal", "DD-RN31"));
            Assert.Equal("{G:0-1}", Datamanager.GetPreset("prefix site", "Vocal", "DD-RN31"));

            Datamanager.SaveLibraryPreset("Drums 2", "DD-RN66", "", "{G:0-4}");
            Datamanager.SaveLibraryPreset("Drums", "DD-RN66", "", "{G:0-1}");
            Assert.Equal("{G:0-1}", Datamanager.GetLibraryPreset("Drums", "DD-RN66"));
            // Library presets follow the same rule: "drums" gets its own row.
            Datamanager.SaveLibraryPreset("drums", "DD-RN66", "", "{G:0-2}");
            Assert.Equal("{G:0-2}", Datamanager.GetLibraryPreset("drums", "DD-RN66"));
        }

        [Fact]
        public void UnitsAreReadCountedAndDeletedByMacOrByName()
        {
            Datamanager.Initialize("unit site");
            InsertUnit("unit site", "amp-1", "00:1D:C1:00:00:01", "10.0.0.5", "1");
            InsertUnit("unit site", "Amp-2", "00:1D:C1:00:00:02", "10.0.0.6", "0");
            Assert.Equal("2", Datamanager.SiteSqlCommand2("unit site", "select count(name) from units;"));

            var units = Datamanager.GetUnits("unit site");
            // GetUnits keys units by upper-cased name, so "amp-1" becomes "AMP-1".
            Assert.Equal(new[] { "AMP-1", "AMP-2" }, units.Keys.OrderBy(k => k));
            Assert.True(units["AMP-1"].isEzDevice);
            Assert.False(units["AMP-2"].isEzDevice);
            Assert.Equal("10.0.0.5", units["AMP-1"].IpAddress);
            Assert.Equal("stage left", units["AMP-1"].keywords);
            Assert.Equal(0, units["AMP-1"].enableDantePolling);

            // The test expects LoadUnits2 to fill mfr2 from the stored mfr column.
            var loaded = Datamanager.LoadUnits2("unit site");
            Assert.Equal("DD-RN31", loaded["AMP-2"].Model);
            Assert.Equal("ELRIVEL", loaded["AMP-2"].mfr2);

            // The MAC is given in lower case, so deleting must match MACs without regard to case.
            Datamanager.DeleteUnit("unit site", "00:1d:c1:00:00:01");
            Assert.Equal(new[] { "AMP-2" }, Datamanager.GetUnits("unit site").Keys);

            // Both units have an empty MAC, so only deleting by name can tell them apart.
            InsertUnit("unit site", "RNET-10-0-0-7", "", "10.0.0.7", "1");
            InsertUnit("unit site", "RNET-10-0-0-8", "", "10.0.0.8", "1");
            // Only the named unit may go, and the name is matched without regard to case.
            Datamanager.DeleteUnitByName("unit site", "rnet-10-0-0-7");
            Assert.Equal(new[] { "AMP-2", "RNET-10-0-0-8" }, Datamanager.GetUnits("unit site").Keys.OrderBy(k => k));
        }

        [Fact]
        public void HelpTopicsAndModelsAreSavedAndRead()
        {
            Datamanager.SaveSystemHelpTopic("Tags", "VGFn\r\ncw==");
            // Saving the same topic again replaces its text, and the topic is then listed once.
            Datamanager.SaveSystemHelpTopic("Tags", "VGFncw==");
            Assert.Equal("VGFncw==", Datamanager.GetSystemHelpTopic("Tags"));
            Assert.Single(Datamanager.GetSystemHelpTopics(), t => t == "Tags");
            // GetSystemModel is expected to return the first of the two texts saved. An unknown
            // model gives "".
            Datamanager.SaveSystemModel("DD-RN77", "http://site", "http://sheet");
            Assert.Equal("http://site", Datamanager.GetSystemModel("DD-RN77"));
            Assert.Equal("", Datamanager.GetSystemModel("none"));
        }
    }
}

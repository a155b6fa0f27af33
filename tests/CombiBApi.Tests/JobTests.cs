/*
 * Runs the jobs that need no lock or cable: exporting the audit as XML or as text, exporting the
 * settings encrypted, preparing offline mode, and translating text. The API comes from
 * CombiBApiFactory, its settings objects are filled in directly, and the written temp file is read
 * back to check the result. TranslationManager.CurrentLanguage is static, so every test starts and
 * ends in English, and the assembly attribute runs no tests in parallel, which keeps that shared
 * language and the TZ variable from being changed by two tests at once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Core.ApiInterfaces;
using Core.Functions;
using Core.Settings.Dto;
using Symelor.Safelock.Globalization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CombiBApi.Tests
{
    /// <summary>
    /// The jobs of the library that run without WPF, through the objects that CombiBApiFactory builds.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly ICombiBApi _api = CombiBApiFactory.GetCombiBApi();
        /// <summary>
        /// GetTempFileName creates an empty file with a unique name; the exports overwrite it and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();

        public JobTests()
        {
            TranslationManager.CurrentLanguage = new CultureInfo("en");
        }

        public void Dispose()
        {
            // Set back to English because a test switches to German, and the language is shared by
            // every test that follows.
            TranslationManager.CurrentLanguage = new CultureInfo("en");
            File.Delete(_path);
        }

        /// <summary>
        /// Fills the audit held by the settings object from GetCombiB30Settings, which ExportAudit
        /// reads. The two entries are added in date order so the export order can be checked.
        /// </summary>
        private IAuditSettings FillAudit()
        {
            var audit = _api.GetCombiB30Settings().AuditSettings;
            audit.LockSerialNumber = "1525000012300";
            audit.SoftwareId = 17;
            audit.BdeSerialNumber = "BDE000000042";
            audit.OpeningCounter = 321;
            audit.ProductionCalendarWeek = 15;
            audit.ProductionYear = 5;
            audit.LockConfiguration = "Dual code:   Active";
            audit.AuditEntries.Add(new AuditEntry { UserId = 3, DateTime = new DateTime(2018, 3, 4, 10, 20, 0), Event = AuditEvent.CodeOk, Payload = "" });
            audit.AuditEntries.Add(new AuditEntry { UserId = 0, DateTime = new DateTime(2018, 3, 5, 11, 0, 0), Event = AuditEvent.CodeWrong, Payload = "OEV: 01 OEBZ: 02" });
            return audit;
        }

        [Fact]
        public void ExportAuditAsXmlWritesHeaderAndEveryEntry()
        {
            FillAudit();

            _api.CombiB30Functions.ExportAudit(_path, AuditFileFormat.Xml);

            var doc = XDocument.Load(_path);
            var settings = doc.Descendants("AuditSettings").Single();
            Assert.Equal("1525000012300", settings.Element("LockSerialNumber").Value);
            Assert.Equal("15 / 2018", settings.Element("DateOfManufacture").Value);
            Assert.Equal("en", settings.Element("CultureName").Value);
            var entries = doc.Descendants("AuditEntry").ToList();
            // Entries keep the order they were added in: CodeOk is written as EventId 5 and
            // CodeWrong as EventId 3.
            Assert.Equal(new[] { "5", "3" }, entries.Select(e => e.Element("EventId").Value));
            Assert.Equal(new[] { "3", "0" }, entries.Select(e => e.Element("UserId").Value));
            Assert.Equal("OEV: 01 OEBZ: 02", entries[1].Element("Payload").Value);
        }

        [Fact]
        public void ExportAuditAsTextWritesTranslatedHeaderAndOneLinePerEntry()
        {
            FillAudit();
            // German labels the header, while the event names and the lock configuration text come
            // out unchanged.
            TranslationManager.CurrentLanguage = new CultureInfo("de");

            _api.CombiB30Functions.ExportAudit(_path, AuditFileFormat.TextFile);

            var lines = File.ReadAllLines(_path);
            Assert.Equal("Seriennummer Schloss: 1525000012300", lines[0]);
            Assert.Equal("Öffnungszähler: 321", lines[4]);
            Assert.Contains("Dual code:   Active", lines);
            // Contains is case sensitive, so "Dual code:   Active" does not match and only the two
            // entry lines are picked.
            var entryLines = lines.Where(l => l.Contains("Code")).ToList();
            Assert.Equal(2, entryLines.Count);
            Assert.Contains("CodeOk", entryLines[0]);
            Assert.Contains("CodeWrong", entryLines[1]);
            // TrimEnd removes any padding at the end of the entry line before the payload is
            // compared.
            Assert.EndsWith("OEV: 01 OEBZ: 02", entryLines[1].TrimEnd());
        }

        [Fact]
        public void ExportSettingsWritesTheSettingsEncrypted()
        {
            var settings = _api.GetCombiB30Settings();
            settings.TimeDelay = 12;
            settings.ConfirmationWindow = 3;
            settings.ExternalInputType = ExternalInputType.RemoteOverride;
            settings.SilentAlarm = true;
            var zone = Environment.GetEnvironmentVariable("TZ");
            // On Unix the local zone is taken from TZ, and ClearCachedData makes TimeZoneInfo read
            // it again; without it the cached zone would still be used.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo"); // a machine not at UTC
            TimeZoneInfo.ClearCachedData();
            try
            {
                settings.SystemDateTime = new DateTime(2018, 3, 4, 10, 20, 0, DateTimeKind.Local);

                _api.ExportSettings(_path);

                var content = File.ReadAllBytes(_path);
                // The property name is absent from the bytes, so the file is not plain XML.
                Assert.DoesNotContain("TimeDelay", Encoding.UTF8.GetString(content));
                var imported = (CombiB30Settings)new XmlSerializer(typeof(CombiB30Settings)).Deserialize(Decrypt(content));
                Assert.Equal(12, imported.TimeDelay);
                Assert.Equal(3, imported.ConfirmationWindow);
                Assert.Equal(ExternalInputType.RemoteOverride, imported.ExternalInputType);
                Assert.True(imported.SilentAlarm);
                // Both values are compared as the same instant in UTC.
                Assert.Equal(settings.SystemDateTime.ToUniversalTime(), imported.SystemDateTime.ToUniversalTime());
                // DateTime equality ignores Kind, so this checks that the wall clock time 10:20 is
                // read back in the zone it was written in.
                Assert.Equal(new DateTime(2018, 3, 4, 10, 20, 0), imported.SystemDateTime);
            }
            finally
            {
                // Runs even when an assertion fails; restoring a null value removes TZ again.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// Decrypts with the key and vector that CombiB30Functions keeps for its files.
        /// </summary>
        private Stream Decrypt(byte[] content)
        {
            var functions = (CombiB30Functions)_api.CombiB30Functions;
            // Reads the private fields _p and _i of the functions object by reflection.
            var p = (double)typeof(CombiB30Functions).GetField("_p", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(functions);
            var i = (string)typeof(CombiB30Functions).GetField("_i", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(functions);
            var encoder = new UnicodeEncoding();
            var decryptor = new RijndaelManaged().CreateDecryptor(
                encoder.GetBytes(p.ToString(CultureInfo.InvariantCulture).Substring(0, 16)), encoder.GetBytes(i));
            return new CryptoStream(new MemoryStream(content), decryptor, CryptoStreamMode.Read);
        }

        [Fact]
        public void OfflineModeOffersAllUserSlotsAndCountsOnlyConfirmedCodes()
        {
            var settings = _api.GetCombiB30Settings();

            settings.InitializeOfflineModeSettings();

            Assert.Equal(2, settings.LockFirmwareVersion);
            // Slots 0 to 30 and slot 95, 32 users in all, none of them with its delete checkbox
            // enabled.
            Assert.Equal(Enumerable.Range(0, 31).Concat(new[] { 95 }), settings.UserCodeSettings.Select(u => u.UserId));
            Assert.All(settings.UserCodeSettings, u => Assert.False(u.IsDeleteCheckboxEnabled));
            Assert.Equal(0, settings.UserCount());

            var user = settings.UserCodeSettings[2];
            user.Pin = "02123456";
            // A pin that is set but not confirmed is not counted; only after PinConfirmed matches
            // does UserCount become 1.
            Assert.Equal(0, settings.UserCount());
            user.PinConfirmed = "02123456";
            Assert.True(user.HasChanges);
            Assert.Equal(1, settings.UserCount());
        }

        [Fact]
        public void TranslationFollowsTheCurrentLanguage()
        {
            CultureInfo announced = null;
            EventHandler<EventArgs<CultureInfo>> handler = (s, e) => announced = e.Value;
            TranslationManager.LanguageChanged += handler;
            try
            {
                Assert.Equal("The lock is not in programming mode.", TranslationManager.Translate("NoProgrammingMode"));

                TranslationManager.CurrentLanguage = new CultureInfo("de");

                Assert.Equal("de", announced.Name);
                Assert.Equal("Das Schloss ist nicht im Programmiermodus.", "NoProgrammingMode".Translate());
                // A key with no translation comes back as the key itself.
                Assert.Equal("NoSuchKey", "NoSuchKey".Translate());
            }
            finally
            {
                // LanguageChanged is a static event, so the handler is removed even when an
                // assertion fails, to keep it from running in later tests.
                TranslationManager.LanguageChanged -= handler;
            }
        }
    }
}

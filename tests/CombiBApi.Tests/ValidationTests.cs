/*
 * Checks the error text that the settings, user code, connection and factory data types return
 * from their string indexers, looked up by property name, where null means the value is valid.
 * Each fact sets properties to values on both sides of a limit and compares the indexer result
 * with a translated key or with literal English text. The constructor sets the language before
 * every fact, since xUnit creates a new instance for each one and every expected string depends on
 * it.
 */
using System.Globalization;
using Connection.SiUsbXp;
using Core.ApiInterfaces;
using Core.Settings.Dto;
using Symelor.Safelock.Globalization;
using Xunit;

namespace CombiBApi.Tests
{
    /// <summary>
    /// The validation rules that the screens show for the settings, the user codes, the master code and the factory data.
    /// </summary>
    public class ValidationTests
    {
        public ValidationTests()
        {
            // This is a static setting, so English stays selected for any other test that runs
            // later in the same process.
            TranslationManager.CurrentLanguage = new CultureInfo("en");
        }

        [Fact]
        public void LockSettingsKeepTimeDelayConfirmationWindowAndManagerInRange()
        {
            // 99 for the delay and 19 for the window pass, while 100 for the delay and -1 for the
            // window below are rejected.
            var settings = new CombiB30Settings { TimeDelay = 99, ConfirmationWindow = 19 };
            Assert.Null(settings["TimeDelay"]);
            Assert.Null(settings["ConfirmationWindow"]);
            // Assigning TimeDelay is expected to raise this flag.
            Assert.True(settings.HasTimeDelayChanges);

            settings.TimeDelay = 100;
            settings.ConfirmationWindow = -1;
            Assert.Equal("TimeDelayValidationMessage".Translate(), settings["TimeDelay"]);
            Assert.Equal("ConfirmationWindowValidationMessage".Translate(), settings["ConfirmationWindow"]);

            // This fills UserCodeSettings and must run before index 1, which is treated as the
            // manager, is read.
            settings.InitializeOfflineModeSettings();
            var manager = settings.UserCodeSettings[1];
            manager.State = UserCodeState.UNRESERVED;
            settings.ManagerIsAvailable = true;
            Assert.Equal("ManagerDoesNotExist".Translate(), settings["ManagerIsAvailable"]);

            // A pin with a matching confirmation clears ManagerDoesNotExist even though State
            // stays UNRESERVED.
            manager.Pin = "01234567";
            manager.PinConfirmed = "01234567";
            Assert.Null(settings["ManagerIsAvailable"]);

            // Switching the manager off resets the dependent dual code option.
            settings.ManagerCanAdjustDualCode = true;
            settings.ManagerIsAvailable = false;
            Assert.False(settings.ManagerCanAdjustDualCode);
        }

        [Fact]
        public void UserCodesBeginWithTheUserIdAndMatchTheirConfirmation()
        {
            // A pin for user 4 must start with "04". The nine-digit pin fails as too long, "05"
            // fails the user id check, and the short "0412" passes.
            var code = new UserCodeSettings { UserId = 4, Pin = "041234567" };
            Assert.Equal("PinIsTooLong".Translate(), code["Pin"]);
            code.Pin = "05123456";
            Assert.Equal("UserIdIsWrong".Translate(), code["Pin"]);
            code.Pin = "0412";
            Assert.Null(code["Pin"]);

            // The confirmation is compared with the current Pin, so the check only means something
            // once Pin is set.
            code.PinConfirmed = "0413";
            Assert.Equal("PinConfirmationDoesNotMatchWithPin".Translate(), code["PinConfirmed"]);
            code.PinConfirmed = "0412";
            Assert.Null(code["PinConfirmed"]);
        }

        [Fact]
        public void UserCodeCheckboxesFollowStateAndExcludeEachOther()
        {
            // A reserved user 0 cannot have its pin edited or be deleted. An unreserved user 0 can
            // have its pin edited, but an unreserved user 3 cannot be disabled.
            var master = new UserCodeSettings { UserId = 0, State = UserCodeState.RESERVED };
            Assert.False(master.IsPinEnabled);
            Assert.False(master.IsDeleteCheckboxEnabled);
            Assert.True(new UserCodeSettings { UserId = 0, State = UserCodeState.UNRESERVED }.IsPinEnabled);
            Assert.False(new UserCodeSettings { UserId = 3, State = UserCodeState.UNRESERVED }.IsDisableCheckboxEnabled);

            var code = new UserCodeSettings { UserId = 3, State = UserCodeState.DISABLED };
            Assert.True(code.Disable);
            Assert.Equal("Disabled", code.StateString);
            Assert.Equal("Not defined", new UserCodeSettings { State = UserCodeState.UNRESERVED }.StateString);
            Assert.True(code.IsDeleteCheckboxEnabled);
            // Delete clears Disable, so the two checkboxes exclude each other, and either one
            // counts as a change.
            code.Delete = true;
            Assert.False(code.Disable);
            Assert.True(code.HasChanges);
        }

        [Fact]
        public void MasterCodeHasAtMostEightDigitsAndBeginsWithZeroZero()
        {
            // Nine digits are too long, a leading "01" fails the user id check, and both
            // "00123456" and a lone "0" pass.
            var connection = new SiUsbXpConnection { MasterPin = "001234567" };
            Assert.Equal("MasterPinToLongValidationMessage".Translate(), connection["MasterPin"]);
            connection.MasterPin = "01123456";
            Assert.Equal("MasterPinUserIdValidationMessage".Translate(), connection["MasterPin"]);
            connection.MasterPin = "00123456";
            Assert.Null(connection["MasterPin"]);
            connection.MasterPin = "0";
            Assert.Null(connection["MasterPin"]);
        }

        [Fact]
        public void FactoryDataStaysWithinWhatTheLockStores()
        {
            // These are the highest values that pass: the WSA number at 2^24 − 1, a four-digit BGR
            // number and week 53. BgrNumber mirrors BgrNumberStart.
            var factory = new CombiB30FactorySettings { WsaNumber = "16777215", BgrNumberStart = 9999, ProductionCalendarWeek = "53" };
            Assert.Null(factory["WsaNumber"]);
            Assert.Null(factory["BgrNumberStart"]);
            Assert.Null(factory["ProductionCalendarWeek"]);
            Assert.Equal(9999, factory.BgrNumber);

            factory.WsaNumber = "16777216";
            Assert.Equal("WSA number can not be greater than 1677215!", factory["WsaNumber"]);
            factory.WsaNumber = "12a";
            Assert.Equal("WSA number must be a numeric value!", factory["WsaNumber"]);
            factory.BgrNumberStart = 10000;
            Assert.Equal("BGR number is too long!", factory["BgrNumberStart"]);
            factory.BgrNumberStart = -1;
            Assert.Equal("BGR number must be positive", factory["BgrNumberStart"]);
            // The version number is held to the same 2^24 − 1 ceiling as the WSA number.
            factory.VersionNumber = 16777216;
            Assert.Equal("Version number can not be greater than 1677215!", factory["VersionNumber"]);
            factory.ProductionCalendarWeek = "54";
            Assert.Equal("A year does not have more than 53 weeks!", factory["ProductionCalendarWeek"]);
            factory.ProductionCalendarWeek = "x";
            Assert.Equal("Calendar week must be numeric!", factory["ProductionCalendarWeek"]);
            // A three-digit software id is rejected.
            factory.SoftwareId = 100;
            Assert.Equal("Software id is too long!", factory["SoftwareId"]);

            // An inhibition time of 4 gives a factor of 1. A time of 2 is rejected with the
            // division message, and the factor stays at 1.
            factory.InhibitionTime = 4;
            Assert.Equal(1, factory.InhibitionFactor);
            factory.InhibitionTime = 2;
            Assert.Equal("Division by zero is not possible!", factory["InhibitionTime"]);
            Assert.Equal(1, factory.InhibitionFactor);

            // "FF" switches factory mode on, and ClearSettings switches it off and resets
            // WsaNumber to "0".
            factory.FactoryState = "FF";
            Assert.True(factory.IsFactoryModeEnabled);
            factory.ClearSettings();
            Assert.False(factory.IsFactoryModeEnabled);
            Assert.Equal("0", factory.WsaNumber);
        }
    }
}

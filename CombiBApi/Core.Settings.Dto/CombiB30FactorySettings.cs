/*
 * Editable factory settings for a device, exposed for WPF binding and validated through
 * IDataErrorInfo. Setters store their value and notify. Some setters also drive other properties:
 * FactoryState re-announces IsFactoryModeEnabled, CanChangeInitialData re-announces
 * CanApplyInitialData, BgrNumberStart overwrites BgrNumber, and InhibitionTime recomputes
 * InhibitionFactor. The indexer returns an error text for a property name, or null when that
 * property is valid. The constructor creates a nested AnalyzeFactorySettings, and ClearSettings
 * restores the starting values of the main fields.
 */
namespace Core.Settings.Dto
{
    using System.ComponentModel;
    using System.Globalization;
    using ApiInterfaces;
    using Microsoft.Practices.Prism.ViewModel;

    public class CombiB30FactorySettings : NotificationObject, ICombiB30FactorySettings, IDataErrorInfo
    {
        #region Fields

        private string _wsaNumber = "0";

        private int _bgrNumber;

        private long _versionNumber;

        /// <summary>
        /// The week is stored as text, so the indexer can report typed input that is not numeric or
        /// is too long. It starts as "0".
        /// </summary>
        private string _productionCalendarWeek = "0";

        private int _productionYear;

        private int _softwareId;

        private int _verifierId;

        private string _factoryState;

        private decimal _inhibitionTime;

        /// <summary>
        /// ClearSettings writes this same value back, so a new instance and a cleared one hold the
        /// same factor.
        /// </summary>
        private int _inhibitionFactor = -858993472;

        private string _lockState;

        private DeviceType _device = DeviceType.Bv30;

        private IAnalyzeFactorySettings _analyzeFactorySettings;

        /// <summary>
        /// Both flags start true. CanApplyInitialData only reports true while both are set.
        /// </summary>
        private bool _canChangeInitialData = true;

        private bool _canApplyInitialData = true;

        private int _bgrNumberStart;
        #endregion

        #region Constructors

        public CombiB30FactorySettings()
        {
            // Created once here. The setter is private, so callers can change its contents but not
            // replace the instance.
            AnalyzeFactorySettings = new AnalyzeFactorySettings();
        }
        #endregion

        #region Properties

        public DeviceType Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        public string WsaNumber
        {
            get
            {
                return _wsaNumber;
            }
            set
            {
                _wsaNumber = value;
                RaisePropertyChanged(() => WsaNumber);
            }
        }

        public int BgrNumber
        {
            get
            {
                return _bgrNumber;
            }
            set
            {
                _bgrNumber = value;
                RaisePropertyChanged(() => BgrNumber);
            }
        }

        public int BgrNumberStart
        {
            get
            {
                return _bgrNumberStart;
            }
            set
            {
                _bgrNumberStart = value;
                // Setting the start value also overwrites BgrNumber, which raises its own
                // notification first. Setting BgrNumber directly leaves BgrNumberStart unchanged.
                BgrNumber = _bgrNumberStart;
                RaisePropertyChanged(() => BgrNumberStart);
            }
        }

        public long VersionNumber
        {
            get
            {
                return _versionNumber;
            }
            set
            {
                _versionNumber = value;
                RaisePropertyChanged(() => VersionNumber);
            }
        }

        public string ProductionCalendarWeek
        {
            get
            {
                return _productionCalendarWeek;
            }
            set
            {
                _productionCalendarWeek = value;
                RaisePropertyChanged(() => ProductionCalendarWeek);
            }
        }

        public int ProductionYear
        {
            get
            {
                return _productionYear;
            }
            set
            {
                _productionYear = value;
                RaisePropertyChanged(() => ProductionYear);
            }
        }

        public int SoftwareId
        {
            get
            {
                return _softwareId;
            }
            set
            {
                _softwareId = value;
                RaisePropertyChanged(() => SoftwareId);
            }
        }

        public int VerifierId
        {
            get
            {
                return _verifierId;
            }
            set
            {
                _verifierId = value;
                RaisePropertyChanged(() => VerifierId);
            }
        }

        public string FactoryState
        {
            get
            {
                return _factoryState;
            }
            set
            {
                _factoryState = value;
                RaisePropertyChanged(() => FactoryState);
                RaisePropertyChanged(() => IsFactoryModeEnabled);
            }
        }

        public bool CanChangeInitialData
        {
            get
            {
                return _canChangeInitialData;
            }
            set
            {
                _canChangeInitialData = value;
                RaisePropertyChanged(() => CanChangeInitialData);
                RaisePropertyChanged(() => CanApplyInitialData);
            }
        }

        public bool CanApplyInitialData
        {
            get
            {
                // Example: _canApplyInitialData true with CanChangeInitialData false yields false.
                return _canApplyInitialData && CanChangeInitialData;
            }
            set
            {
                _canApplyInitialData = value;
                RaisePropertyChanged(() => CanApplyInitialData);
            }
        }

        public bool IsFactoryModeEnabled
        {
            get
            {
                // Only the exact, case-sensitive text "FF" counts. Null or empty yields false.
                return _factoryState == "FF";
            }
        }

        public decimal InhibitionTime
        {
            get
            {
                return _inhibitionTime;
            }
            set
            {
                _inhibitionTime = value;
                // The factor is recomputed and announced before InhibitionTime's own notification,
                // so listeners already see the matching factor.
                CalculateInhibitionFactor();
                RaisePropertyChanged(() => InhibitionTime);
            }
        }

        public int InhibitionFactor
        {
            get
            {
                return _inhibitionFactor;
            }
            set
            {
                _inhibitionFactor = value;
                RaisePropertyChanged(() => InhibitionFactor);
            }
        }

        public string LockState
        {
            get
            {
                return _lockState;
            }
            set
            {
                _lockState = value;
                RaisePropertyChanged(() => LockState);
            }
        }

        public IAnalyzeFactorySettings AnalyzeFactorySettings
        {
            get
            {
                return _analyzeFactorySettings;
            }
            private set
            {
                _analyzeFactorySettings = value;
                RaisePropertyChanged(() => AnalyzeFactorySettings);
            }
        }

        #endregion

        #region Implementation of IDataErrorInfo

        public string Error
        {
            get
            {
                // Always null: errors are reported per property through the indexer only.
                return null;
            }
        }

        /// <summary>
        /// A validating binding calls this with a property name. Null means valid, and any other
        /// text is the error shown. Names not matched exactly (case-sensitive) always return null.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;

                if(name == "WsaNumber")
                {
                    long wsaNr;
                    // The text is parsed once for the upper bound and again to detect non-numeric
                    // input. Example: "16777216" is over the limit, and "12a" fails to parse.
                    if (long.TryParse(WsaNumber, out wsaNr) && wsaNr > 16777215)
                        result = "WSA number can not be greater than 1677215!";
                    else if(!long.TryParse(WsaNumber, out wsaNr))
                        result = "WSA number must be a numeric value!";
                }
                else if(name == "BgrNumberStart")
                {
                    // The length counts digits plus a minus sign, so 9999 passes and 10000 fails.
                    // -5 passes the length test and is caught by the sign check, while -1234 has
                    // length 5 and is reported as too long.
                    if (BgrNumberStart.ToString(CultureInfo.InvariantCulture).Length > 4)
                        result = "BGR number is too long!";
                    else if (BgrNumberStart < 0)
                        result = "BGR number must be positive";
                }
                else if (name == "VersionNumber")
                {
                    if (VersionNumber > 16777215)
                        result = "Version number can not be greater than 1677215!";
                }
                else if (name == "ProductionCalendarWeek")
                {
                    // This message can be overwritten by the parse check below. "123" is too long,
                    // but it also parses to 123 > 53, so the weeks message wins. "" and "ab" end
                    // with the numeric message.
                    if (ProductionCalendarWeek.Length > 2)
                        result = "Calendar week is too long!";
                    int calendarWeek;
                    if(int.TryParse(ProductionCalendarWeek, out calendarWeek))
                    {
                        if (calendarWeek > 53)
                            result = "A year does not have more than 53 weeks!";
                    }
                    else
                    {
                        result = "Calendar week must be numeric!";
                    }
                }
                else if (name == "ProductionYear")
                {
                    // Four characters at most: 2024 passes and 10000 fails.
                    if (ProductionYear.ToString(CultureInfo.InvariantCulture).Length > 4)
                        result = "Production year is too long!";
                }
                else if (name == "SoftwareId")
                {
                    // Two characters at most, counting a minus sign: 99 and -1 pass, 100 fails.
                    // VerifierId below uses the same rule.
                    if (SoftwareId.ToString(CultureInfo.InvariantCulture).Length > 2)
                        result = "Software id is too long!";
                }
                else if (name == "VerifierId")
                {
                    if (VerifierId.ToString(CultureInfo.InvariantCulture).Length > 2)
                        result = "Verifier id is too long!";
                }
                else if (name == "InhibitionTime")
                {
                    // Decimal text includes the point and any stored trailing zeros, so 12.5 has
                    // length 4. The value 2 is rejected because CalculateInhibitionFactor would
                    // divide by 2/2 − 1 = 0.
                    if (InhibitionTime.ToString(CultureInfo.InvariantCulture).Length > 8)
                        result = "Inhibition factor is too long!";
                    else if(InhibitionTime == 2)
                        result = "Division by zero is not possible!";
                }

                return result;
            }
        }
        #endregion

        #region Implementation of ICombiB30FactorySettings

        /// <summary>
        /// Every reset goes through its setter, so each one notifies. Setting InhibitionTime to 0
        /// first computes a factor of 1/(0/2 − 1) = −1, which the next line overwrites with the
        /// starting value. BgrNumberStart, LockState, the two Can flags and AnalyzeFactorySettings
        /// are left as they are.
        /// </summary>
        public void ClearSettings()
        {
            WsaNumber = 0.ToString();
            BgrNumber = 0;
            VersionNumber = 0;
            ProductionCalendarWeek = 0.ToString();
            ProductionYear = 0;
            SoftwareId = 0;
            VerifierId = 0;
            FactoryState = string.Empty;
            InhibitionTime = 0;
            InhibitionFactor = -858993472;
            Device = DeviceType.Bv30;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Factor = 1 / (InhibitionTime/2 − 1), rounded to the nearest int with ties to even.
        /// Examples: time 4 gives 1, time 3 gives 2, time 1 gives −2, and time 6 gives 0.5, which
        /// rounds to 0. At exactly 2 nothing is computed and the previous factor stays.
        /// </summary>
        private void CalculateInhibitionFactor()
        {
            if(InhibitionTime != 2)
            {
                decimal result = 1.0m/(InhibitionTime/2 - 1.0m);
                // Values near 2 produce huge results, for example 2.0000000002 gives 1e10. When
                // the magnitude is not below int.MaxValue, the conversion is skipped and the
                // factor keeps its previous value.
                if (System.Math.Abs(result) < int.MaxValue)
                    InhibitionFactor = System.Convert.ToInt32(result);
            }
        }
        #endregion
    }
}

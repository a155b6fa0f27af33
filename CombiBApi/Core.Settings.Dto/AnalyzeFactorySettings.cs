/*
 * Holds device production values read for analysis as bindable properties: device type, WSA number
 * kept as text, verifier, version, software id, production week and year, BGR number, info flash
 * and factory state. Each setter stores its value and then raises a change notification through
 * Prism's NotificationObject, so bound views refresh. ClearSettings puts most of these values back
 * to zero by going through the same setters.
 */
namespace Core.Settings.Dto
{
    using ApiInterfaces;
    using Microsoft.Practices.Prism.ViewModel;

    public class AnalyzeFactorySettings : NotificationObject, IAnalyzeFactorySettings
    {
        #region Fields

        /// <summary>
        /// Starts as Bv30, so a new instance reports that device until a value is assigned.
        /// </summary>
        private DeviceType _device = DeviceType.Bv30;

        /// <summary>
        /// The WSA number is stored as text and starts as "0", the same text ClearSettings writes
        /// back.
        /// </summary>
        private string _wsaNumber = "0";

        private int _verifierId;

        private long _versionNumber;

        private int _softwareId;

        private int _productionCalendarWeek;

        private int _productionYear;

        private int _bgrNumber;

        private int _bgrStartNumber;

        private string _infoFlash;

        private string _factoryState;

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
                // The lambda form names the property in code rather than in a string, so renaming
                // the property keeps the notification name in step.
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

        public int ProductionCalendarWeek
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

        public string InfoFlash
        {
            get
            {
                return _infoFlash;
            }
            set
            {
                _infoFlash = value;
                RaisePropertyChanged(() => InfoFlash);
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
            }
        }
        #endregion

        #region Implementation of IAnalyzeFactorySettings

        /// <summary>
        /// Each reset goes through its property setter, so every cleared value raises its own
        /// change notification. Device, InfoFlash and FactoryState are not assigned here and keep
        /// their current values.
        /// </summary>
        public void ClearSettings()
        {
            // 0.ToString() yields "0", which keeps the property in its string form.
            WsaNumber = 0.ToString();
            BgrNumber = 0;
            VersionNumber = 0;
            ProductionCalendarWeek = 0;
            ProductionYear = 0;
            SoftwareId = 0;
            VerifierId = 0;
        }

        #endregion

    }
}

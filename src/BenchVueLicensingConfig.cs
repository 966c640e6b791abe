namespace Keysight.BenchVue.Common.Licensing
{
    public class BenchVueLicensingConfig : IBVLicenseConfig
    {
        /// <summary>
        /// Defaults describe no license: an invalid FLO type, no active type, and an expiration in
        /// year 1000, earlier than any current date.
        /// </summary>
        public BenchVueLicensingConfig()
        {
            FLOLicenseType = FLOLicenseType.Invalid;
            BVLicenseType = ActiveLicenseType.None;
            ExpirationDate = new System.DateTime(1000, 1, 1);
            // Strings start empty, so they stay non-null unless a setter assigns null.
            FeatureName = string.Empty;
            Version = string.Empty;
            HostID = string.Empty;
        }

        public FLOLicenseType FLOLicenseType
        {
            get;
            set;
        }

        public ActiveLicenseType BVLicenseType
        {
            get;
            set;
        }
        public System.DateTime ExpirationDate
        {
            get;
            set;
        }
        public string FeatureName
        {
            get;
            set;
        }
        public string Version
        {
            get;
            set;
        }
        public string HostID
        {
            get;
            set;
        }
    }
}

using System;

namespace Keysight.BenchVue.Common.Licensing
{
    /// <summary>
    /// Enumeration for the Active License Types - In BenchVue, we can have both FLO float forward, or BV license acquisition
    /// </summary>
    public enum ActiveLicenseType
    {
        /// <summary>
        /// No License to BenchVue.  Demo mode should be activated
        /// </summary>
        [System.ComponentModel.Description("No License")]
        None,
        /// <summary>
        /// Trial-v7 or count - based license
        /// </summary>
        [System.ComponentModel.Description("7 Days Trial")]
        Trial,
        /// <summary>
        /// Time-bound (Check k pmon>flo api for the specific license type and alse the expiration date to query
        /// </summary>
        [System.ComponentModel.Description("Time-Based")]
        TimeBound,
        /// <summary>
        /// Perpetual license (either floating or nodelocked)
        /// </summary>
        [System.ComponentModel.Description("Perpetual")]
        FullPerpetual,
        /// <summary>
        /// Perpetual BenchVue License expired (only on perpetual license for 1 year)
        /// </summary>
        [System.ComponentModel.Description("Perpetual Subscription Expired")]
        PerpetualSubscriptionExpired,
        /// <summary>
        /// All license seats on the network are taken, cant' get a license
        /// </summary>
        [System.ComponentModel.Description("All License Consumed on Network")]
        AllUsed,
        /// <summary>
        /// License based on a key
        /// </summary>
        KeyBased,
        /// <summary>
        /// License type not applicable for App like Infiniium online
        /// </summary>
        [System.ComponentModel.Description("Not applicable for App")]
        NotApplicable
    }

    /// <summary>
    /// Enumeration for the FLO License Types
    /// </summary>
    public enum FLOLicenseType
    {

        /// <summary>
        /// Invalid License 
        /// </summary>
        [System.ComponentModel.Description("Invalid")]
        Invalid = 0,
        /// <summary>
        /// Node locked Licnese to the host
        /// </summary>
        [System.ComponentModel.Description("Node-Locked(Fixed)")]
        NodeLocked = 1,
        /// <summary>
        /// Floating license on the network
        /// </summary>
        [System.ComponentModel.Description("Floating(Network)")]
        Floating = 2,
        /// <summary>
        /// Transportable license using TRS (Can query the tranferedHostID to get which host this license is transferred to
        /// </summary>
        [System.ComponentModel.Description("Transportable")]
        Transportable = 3,
        /// <summary>
        /// Usb Licene on the host (Can query the USBLicenseCount to tell how many USB Licenses are generated for this type)
        /// </summary>
        [System.ComponentModel.Description("USB Portable")]
        USB = 4,
        /// <summary>
        /// BorrowedLicense from a floating source in this Network ( ccan ask for number of days, as in when wusll the borrow nees ot be returned)
        /// </summary>
        [System.ComponentModel.Description("Borrowed")]
        Borrowed = 5,
        /// <summary>
        /// Bundled License - Can Only call from an instrument. K-pml flo api should throw exception if run on a PC
        /// </summary>
        [System.ComponentModel.Description("Included With Instrument")]
        BundledLicense = 6,
        /// <summary>
        /// Key based license
        /// </summary>
        [System.ComponentModel.Description("Key Based")]
        KeyBased = 7
    }

    /// <summary>
    /// A feature's license lifecycle: DetectLicense finds a license. Where
    /// IsLicenseCheckOutSupported is true, CheckOutLicense requests the given number of licenses
    /// and CheckInLicense returns them. IsLicenseCheckedOut reports which of those two states the
    /// feature is in.
    /// </summary>
    public interface IAgtLicensedFeature
    {
        /// <summary>
        /// Detect License for the feature
        /// </summary>
        /// <returns></returns>
        bool DetectLicense();

        /// <summary>
        /// Checks if the license check out is supported
        /// </summary>
        bool IsLicenseCheckOutSupported { get; }

        /// <summary>
        /// Gets whether or not a license has been checked out
        /// </summary>
        bool IsLicenseCheckedOut { get; }

        /// <summary>
        /// Checkout the specified number of licenses
        /// </summary>
        /// <param name="requiredLicenseCount"></param>
        void CheckOutLicense(int requiredLicenseCount);

        /// <summary>
        /// Check in any license 
        /// </summary>
        void CheckInLicense();
    }

    /// <summary>
    /// Describes one license found for a feature: the feature, its expiry, version and host, plus
    /// its BenchVue-level and FLO-level types. The two types are kept as separate values.
    /// </summary>
    public interface IBVLicenseConfig
    {
        string FeatureName { get; set; }
        /// <summary>
        /// DateTime is a value type, so an expiry can never be null; a license without one still
        /// has to carry some date here.
        /// </summary>
        DateTime ExpirationDate { get; set; }

        ActiveLicenseType BVLicenseType { get; set; }
        /// <summary>
        /// The zero member of each enum is None and Invalid, so an unassigned backing field of
        /// either type reads as that member.
        /// </summary>
        FLOLicenseType FLOLicenseType { get; set; }

        /// <summary>
        /// Version and HostID are plain strings; the interface sets no format for either.
        /// </summary>
        string Version { get; set; }
        string HostID { get; set; }
    }
}

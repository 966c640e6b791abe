/*
 * Event data that carries one AgilentLicense, stored when the object is built and exposed
 * read-only through LicenseInfo.
 */
using Keysight.Ccl.Licensing.Api.Full;
using System;

namespace Keysight.BenchVue.Common.Licensing
{
    public class AgilentLicenseEventArgs : EventArgs
    {
        AgilentLicense _license;
        public AgilentLicenseEventArgs(AgilentLicense license)
        {
            _license = license;
        }
        public AgilentLicense LicenseInfo { get { return _license; } }
    }
}

/*
 * Extension that maps a license type entity and a caller-supplied count of used seats to the
 * LicenseInfoModel contract: Description becomes Name, CountValue becomes Total, and null input
 * yields null.
 */
using Priletor.Online.License.Data.Entities;
using Priletor.Online.License.Service.Contracts;

namespace Priletor.Online.License.Service.Converters
{
    public static class LicenseInfoConverter
    {
        public static LicenseInfoModel ToModel(this LicenseType license, int used)
        {
            if (license == null)
            {
                return null;
            }
            LicenseInfoModel model = new LicenseInfoModel
            {
                Id = license.Id,
                Name = license.Description,
                Total = license.CountValue,
                Used = used
            };
            return model;
        }
    }
}

/*
 * Declares license operations for seating and releasing users, checking Features flags, and
 * storing or removing device logins.
 */
using Models.Licence;
using Models.Response;

[Flags]
public enum Features
{
    /// <summary>
    /// The enum is marked Flags, and each feature takes its own bit so that values can be combined.
    /// </summary>
    CustomerLogin = 1 << 0
}

namespace Models.Interfaces
{
    public interface ILicense
    {
        public QueryResponse<object> AddUser(int userId, string userName);
        public bool releaseLicense(int userId, string userName);
        public bool isFeatureActive(Features feature);
        public Task<QueryResponse<LicenseLogin[]>> addUserLoginToDataBase(int userId, string deviceDescription, string generatedUID);
        public Task<QueryResponse<object>> removeDeviceFromDB(int id);
        public Task<QueryResponse<object>> removeDeviceFromDbByUid();

    }
}

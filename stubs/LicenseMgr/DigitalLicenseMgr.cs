/*
 * Stand-in for the maker's licence service, which can't be had here. It holds no key and reaches
 * no server: every check, activation and deactivation is refused, and no bypass is granted.
 */
namespace AlmeNia.LicenseMgr
{
    public class LicenseReply
    {
        public bool Success { get; set; }
        public string LicenseKey { get; set; }
        public string Token { get; set; }
    }

    public interface ILicensing
    {
        LicenseReply IsLicenseValid();
        bool ShowActivationDialog();
        bool IsLicenseBypass();
        LicenseReply DectivateLicense(string token);
        void RemoveKeyAndToken();
    }

    public class DigitalLicenseMgr : ILicensing
    {
        public LicenseReply IsLicenseValid() => new LicenseReply { Success = false };

        // No activation can be made, so the caller ends the program.
        public bool ShowActivationDialog() => false;

        public bool IsLicenseBypass() => false;

        public LicenseReply DectivateLicense(string token) => new LicenseReply { Success = false };

        // The stand-in stores no key or token, so there is nothing to remove.
        public void RemoveKeyAndToken() { }
    }
}

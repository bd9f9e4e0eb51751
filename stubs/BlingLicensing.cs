// Stand-in for the licensing service's client (BlingLicensing). The real service can't be had here;
// this license refuses every feature, always, and reloading it changes nothing. No key, file,
// setting or date unlocks a feature.
namespace InternetVideoDownloader
{
    public class BlingLicense
    {
        public bool CheckFeature(string feature)
        {
            return false;
        }
    }

    public static class BlingLicensing
    {
        private static BlingLicense m_license = new BlingLicense();

        public static BlingLicense CurrentLicense
        {
            get { return m_license; }
        }

        /// <summary>
        /// Reloads the license from the service; the stand-in's license still refuses everything.
        /// </summary>
        public static void LoadLicense()
        {
            m_license = new BlingLicense();
        }
    }
}

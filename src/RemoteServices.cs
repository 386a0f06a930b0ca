/*
 * Supplies YooAsset with download URLs by joining a stored host address and a file name with a
 * slash, with one host for the main URL and one for the fallback.
 */
using YooAsset;

namespace Game.Scripts.Main
{
    public class RemoteServices : IRemoteServices
    {
        private readonly string _defaultHostServer;
        private readonly string _fallbackHostServer;

        public RemoteServices(string defaultHostServer, string fallbackHostServer)
        {
            _defaultHostServer = defaultHostServer;
            _fallbackHostServer = fallbackHostServer;
        }

        string IRemoteServices.GetRemoteMainURL(string fileName)
        {
            // For example, host "R/v1" and file "a.bundle" give "R/v1/a.bundle". A host that ends
            // in "/" gives a double slash.
            return $"{_defaultHostServer}/{fileName}";
        }

        string IRemoteServices.GetRemoteFallbackURL(string fileName)
        {
            return $"{_fallbackHostServer}/{fileName}";
        }
    }
}

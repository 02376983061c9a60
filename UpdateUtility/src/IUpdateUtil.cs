using System;

namespace UpdateUtility
{
    /// <summary>
    /// Registration of installed products, modules and devices with the local update service, which
    /// then keeps them up to date.
    /// </summary>
    public interface IUpdateUtil
    {
        void RegisterDevice(Device device);
        void RegisterModule(string product, string moduleId, Version version, UpdateModule updateModule);
        void RegisterProductWithDisplayVersion(string product, Version version, string displayVersion, string icon);
        void RemoveModule(string product, string moduleId);
        void SetEndpoint(string product, string endpoint);
        void SetLaunchDetails(string product, string path, string args);
    }
}

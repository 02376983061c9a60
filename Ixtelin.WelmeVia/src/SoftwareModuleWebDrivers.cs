/*
 * Wraps an UpdateModule given at construction, taking its file name and conversion result from it,
 * while installed state comes only from the IsDriverInstalled flag that callers set.
 */
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    public class SoftwareModuleWebDrivers : SoftwareModuleWeb
    {
        private readonly UpdateModule updateModule;

        public SoftwareModuleWebDrivers(UpdateModule updateModule)
        {
            this.updateModule = updateModule;
        }

        public bool IsDriverInstalled { get; set; }

        public UpdateModule UpdateModule => updateModule;

        public override UpdateModule ConvertToUpdateModule() => UpdateModule;

        public override string GetFileName()
        {
            return updateModule.FileName;
        }

        public override bool IsModuleInstalled()
        {
            return IsDriverInstalled;
        }
    }
}

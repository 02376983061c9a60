using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// A module's installer exit codes and what each means to the installer.
    /// </summary>
    [CollectionDataContract(Namespace = "", ItemName = "ErrorMapping", KeyName = "ErrorCode", ValueName = "ErrorType")]
    public class ErrorMappings : Dictionary<int, InstallerErrorCodes>
    {
    }
}

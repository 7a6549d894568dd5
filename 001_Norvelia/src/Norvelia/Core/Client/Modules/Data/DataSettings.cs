/*
 * Settings type for the data modules; it declares no fields of its own.
 */
using UnityEngine;

namespace Norvelia.Core.Client.Modules.Data
{
    public class DataSettings : ModuleSettings
    {

    }
}

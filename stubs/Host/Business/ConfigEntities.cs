// Stand-in for the host client's JALLATIX.CU.CommonBusiness library: the config entities GetConfigInfo answers with.
using System.Collections.Generic;

namespace JALLATIX.CU.CommonBusiness.Config
{
    public class ConfigItemEntity
    {
        public string ConfigValue { get; set; }
    }

    public class ConfigInfoEntity
    {
        public List<ConfigItemEntity> ConfigList { get; set; }
    }
}

/*
 * Exposes one app-config feature flag, exported through MEF as IFeatureSwitches, which
 * Apex3DRunner checks before adding its rollback-only arguments.
 */
using System.ComponentModel.Composition;
using Extensions.SharedComponents;

namespace SyreVik
{
    [Export(typeof(IFeatureSwitches))]
    public class FeatureSwitches : IFeatureSwitches
    {
        public bool PlgsRollbackEnabled
        {
            get
            {
                // Contains the BIN_INTEN threshold parameter.
                var rollbackSwitchKey = "IonAccountingRollback-DBD484CF-940B-4B21-830A-392CBC2DF483";

                // The key is looked up on every read of the property; nothing is cached here.
                return AppConfigHelper.IsFeatureEnabledInAppConfig(rollbackSwitchKey);
            }
        }
    }
}

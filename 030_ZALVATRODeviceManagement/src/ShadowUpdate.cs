/*
 * Parses a shadow delta message and applies it. Execute first raises the delta event on the cloud
 * client. Only if NewState has been set on the arguments by then does it let SoftwareUpdateInfo
 * amend that state and send it through UpdateShadowAndClearDesired.
 */
using System;
using System.Threading.Tasks;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    internal class ShadowUpdate
    {
        private readonly ShadowUpdateDeltaEventArgs _args;

        public SoftwareUpdateInfo? SoftwareUpdateInfo { get; }

        public ShadowUpdate(string messageBody)
        {
            _args = new ShadowUpdateDeltaEventArgs(messageBody);
            // The boolean from TryCreate is discarded. The property holds whatever info it
            // outputs, and Execute skips UpdateShadow when that is null.
            SoftwareUpdateInfo.TryCreate(_args, out var info);
            SoftwareUpdateInfo = info;
        }

        public async Task Execute(CloudClient cloudClient)
        {
            cloudClient.RaiseShadowUpdateDelta(_args);
            if (_args.NewState != null)
            {
                SoftwareUpdateInfo?.UpdateShadow(_args);
                await cloudClient.UpdateShadowAndClearDesired(_args.NewState).ConfigureAwait(false);
            }
        }
    }
}

using System;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    /// <summary>
    /// SC30 Device plugin sdk, extended from PluginInterfaces.DeviceSDK
    /// </summary>
    public class SC30_DeviceSDK : DeviceSDK
    {
        /// <summary>
        /// Kept but not used; GetActions reads the data service type by reflection.
        /// </summary>
        private SC30_DeviceDataService sc30_DeviceDataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SC30_DeviceSDK" /> class.
        /// </summary>
        /// <param name="dataService">The data service instance.</param>
        public SC30_DeviceSDK(SC30_DeviceDataService dataService)
        {
            this.sc30_DeviceDataService = dataService;
        }

        /// <summary>
        /// Get actions definition in json string
        /// </summary>
        /// <returns>
        /// Actions in json string format
        /// </returns>
        public override string GetActions()
        {
            // Publishes the data service's methods marked ExportAction as JSON; parameters of
            // other types throw "Unknown type".
            return SC30_DeviceDataService.GetActions(typeof(SC30_DeviceDataService));
        }

        /// <summary>
        /// Invoke a speical hardware action with return value.
        /// </summary>
        /// <param name="actionName">The name of the hardware action.</param>
        /// <param name="returnValue">The return value of the hardware action.</param>
        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            // Set before the try because out parameters must be assigned on every path; no action
            // is run and the result is always 0.0.
            returnValue = 0.0;
            try
            {
                returnValue = 0.0;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Invoke a speical hardware action with return value.
        /// </summary>
        /// <param name="actionName">The name of the hardware action.</param>
        /// <param name="returnValue">The return value of the hardware action.</param>
        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            // No action is run; the result is always an empty string.
            returnValue = string.Empty;
            try
            {
                returnValue = string.Empty;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Invoke a speical hardware action without return value
        /// </summary>
        /// <param name="actionName">The name of the hardware action.</param>
        /// <param name="paramValue">The parameter in double to pass to hardware</param>
        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            // The action name and value are ignored; nothing is sent to hardware.
            try
            {
             
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Invokes the hardware action without return value.
        /// </summary>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="strParams">Parameter to send to hardware.</param>
        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
        }
    }
}

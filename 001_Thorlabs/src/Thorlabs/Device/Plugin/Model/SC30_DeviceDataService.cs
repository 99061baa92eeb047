/*
 * Opens and closes one SC30 device through DeviceService and describes exported actions as JSON.
 * The plugin entry's scan fills the static _existing_device_list, so TryOpenDevice only succeeds
 * for serials seen in the latest scan. OpenDevice closes whatever this instance holds, opens the
 * new device, starts the queue thread and records the serial in the static _connected_SC30_Device
 * list, and TryCloseDevice undoes those steps. That connected list is shared by all instances, and
 * the scan uses it to leave open devices out. GetActions reflects over public methods marked with
 * ExportActionAttribute and maps their types through ConvertToBaseType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;
using TL_DeviceSDKCS;

namespace Thorlabs.Device.Plugin.Model
{
    public class SC30_DeviceDataService : DataService
    {
        /// <summary>
        /// Status codes of the open and close methods; ERROR is also written to deviceHandle after
        /// a close.
        /// </summary>
        public const int ERROR = -1;
        public const int SUCCESS = 1;
        /// <summary>
        /// Serial-to-device map shared by every instance; the plugin entry's scan replaces its
        /// contents, and TryOpenDevice and OpenDevice read it.
        /// </summary>
        public static Dictionary<string, TL_Device> _existing_device_list
            = new Dictionary<string, TL_Device>();
        /// <summary>
        /// Serials opened by any instance; the scan skips these, and the close paths remove them
        /// again.
        /// </summary>
        public static List<string> _connected_SC30_Device
           = new List<string>();
        public TL_Device _hDevice = null;
        /// <summary>
        /// Must be set before a device is opened, since OpenDevice and TryCloseDevice use it
        /// without a null check.
        /// </summary>
        public MainContentViewModel _main_vm = null;
        public UInt32 _comm_port_polling_event_handler_id;
        /// <summary>
        /// Initializes a new instance of the <see cref="SC30_DeviceDataService" /> class.
        /// </summary>
        public SC30_DeviceDataService(){}

        /// <summary>
        /// Try open device with specifi serial
        /// </summary>
        /// <param name="serialNo"></param>
        /// <returns></returns>
        public override int TryOpenDevice(string serialNo)
        {
            // An unknown serial returns ERROR (-1) and leaves the current connection alone.
            if(_existing_device_list.ContainsKey(serialNo))
            {
                return OpenDevice(serialNo);
            }
            else
            {
                return ERROR;
            }
        }

        /// <summary>
        /// Try close device
        /// </summary>
        /// <returns></returns>
        public override int TryCloseDevice()
        {
            if (this.IsConnected)
            {
                StopQueueThread();
                // When the device is not operable, only the bookkeeping is reset and SUCCESS is
                // returned without CloseDevice. When it is operable but _hDevice is null, neither
                // branch returns and control falls through to the cleanup below.
                if (_main_vm.IsDeviceOperable)
                {
                    if (this._hDevice != null)
                    {
                        int result = DeviceService.CloseDevice(_hDevice);
                        deviceHandle = ERROR;
                        _connected_SC30_Device.Remove(this.SerialNO);
                        return result;
                    }
                } else
                {
                    deviceHandle = ERROR;
                    _connected_SC30_Device.Remove(this.SerialNO);
                    return SUCCESS;
                }
                
            }
            // Reached when nothing was closed above; drops the serial from the shared list so a
            // later scan lists the device again.
            if (!string.IsNullOrWhiteSpace(this.SerialNO) && _connected_SC30_Device.Contains(this.SerialNO))
            {
                _connected_SC30_Device.Remove(this.SerialNO);
            }
            return SUCCESS;
        }
        /// <summary>
        /// Opens the device and init device status
        /// </summary>
        public int OpenDevice(string serialNo)
        {
            this.TryCloseDevice();
            // Direct indexing throws KeyNotFoundException for a serial that is not in the map,
            // which is the case TryOpenDevice filters out.
            this._hDevice = _existing_device_list[serialNo];
            deviceHandle = DeviceService.OpenDevice(_hDevice);
            // A non-negative handle means success; on failure SerialNO is cleared and ERROR
            // returned, and the earlier close stays in effect.
            if (deviceHandle >= 0)
            {
                this.SerialNO = serialNo;
                this.StartQueueThread();
                _connected_SC30_Device.Add(this.SerialNO);
                _main_vm.IsDeviceOperable = true;
                return SUCCESS;
            }
            this.SerialNO = "";
            return ERROR;



        }
        #region refelaction base of eV SDK
        /// <summary>
        /// Gets the actions.
        /// </summary>
        /// <param name="t">The Type of the action.</param>
        /// <returns></returns>
        public static string GetActions(Type t)
        {
            //reflections to get actions json string
            List<DeviceAction> deviceActions = new List<DeviceAction>();
            // GetMethods yields public instance and static methods, inherited ones included; only
            // those with ExportActionAttribute become actions.
            foreach (var item in t.GetMethods())
            {
                ExportActionAttribute export = (ExportActionAttribute)Attribute.GetCustomAttribute(item, typeof(ExportActionAttribute));

                if (export != null)
                {
                    DeviceAction action = new DeviceAction();
                    action.Name = item.Name;
                    action.ReturnType = ConvertToBaseType(item.ReturnType);
                    action.Unit = export.Unit;
                    action.Parameters = new List<ActionParameter>();
                    foreach (var pItem in item.GetParameters())
                    {
                        // Every parameter of an exported method needs ParameterAttribute, because
                        // pa is read directly.
                        ParameterAttribute pa = (ParameterAttribute)Attribute.GetCustomAttribute(pItem, typeof(ParameterAttribute));
                        ActionParameter actionParam = new ActionParameter();
                        if (string.IsNullOrEmpty(pa.Name))
                        {
                            actionParam.Name = pItem.Name;
                        }else
                        {
                            actionParam.Name = pa.Name;
                        }
                        actionParam.Max = pa.Max;
                        actionParam.Min = pa.Min;
                        actionParam.Unit = pa.Unit;
                        actionParam.ParamType = ConvertToBaseType(pItem.ParameterType);
                        // Enum members become flat name,value pairs: for Low = 0 and High = 2 the
                        // loop builds "Low,0,High,2", with no comma after the last pair.
                        if (actionParam.ParamType == BaseType.Enum)
                        {
                            string[] names = Enum.GetNames(pItem.ParameterType);
                            for(int i = 0; i< names.Length;i++)
                            {
                                actionParam.EnumDefinition += string.Format("{0},{1}", names[i], Convert.ToInt32(Enum.Parse(pItem.ParameterType,names[i])));
                                if(i != (names.Length - 1))
                                {
                                    actionParam.EnumDefinition += ",";
                                }
                            }

                        }

                        action.Parameters.Add(actionParam);
                    }
                    deviceActions.Add(action);
                }
               
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(deviceActions, Newtonsoft.Json.Formatting.Indented);

        }


        /// <summary>
        /// Converts to plugin basetype.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns>Plugin base type</returns>
        /// <exception cref="System.Exception">Unknown type</exception>
        private static BaseType ConvertToBaseType(Type t)
        {
            // Only void, Int32, double, string and enums map; any other type, bool for example,
            // throws and aborts GetActions for the whole type.
            if (t == typeof(void))
            {
                return BaseType.Void;
            }
            else if (t == typeof(Int32))
            {
                return BaseType.Int32;
            }
            else if (t == typeof(double))
            {
                return BaseType.Double;
            }
            else if (t == typeof(String))
            {
                return BaseType.String;
            }
            else
            {
                if (t.IsEnum)
                {
                    return BaseType.Enum;
                }
                else
                {
                    throw new Exception("Unknown type");
                }
            }
        }
        #endregion

    }
}

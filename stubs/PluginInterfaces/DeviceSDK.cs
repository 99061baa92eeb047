// Stand-in for the host program's contract assembly Thorlabs.PluginInterfaces: the hardware
// actions a plug-in publishes to the host's scripting, written from the plug-in's callers.
using System;
using System.Collections.Generic;

namespace Thorlabs.PluginInterfaces
{
    public abstract class DeviceSDK
    {
        /// <summary>The actions as JSON: a list of DeviceAction.</summary>
        public abstract string GetActions();

        public abstract void InvokeQueryAction(string actionName, out double returnValue);

        public abstract void InvokeQueryAction(string actionName, out string returnValue);

        public abstract void InvokeNonQueryAction(string actionName, double paramValue);

        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }

    public enum BaseType
    {
        Void,
        Int32,
        Double,
        String,
        Enum,
    }

    public class DeviceAction
    {
        public string Name { get; set; }
        public BaseType ReturnType { get; set; }
        public string Unit { get; set; }
        public List<ActionParameter> Parameters { get; set; }
    }

    public class ActionParameter
    {
        public string Name { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public string Unit { get; set; }
        public BaseType ParamType { get; set; }
        /// <summary>For enums: name,value pairs joined by commas.</summary>
        public string EnumDefinition { get; set; }
    }

    /// <summary>Marks a method as an action published to the host.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        public string Unit { get; set; }
    }

    /// <summary>Describes a parameter of an exported action.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public string Unit { get; set; }
    }
}

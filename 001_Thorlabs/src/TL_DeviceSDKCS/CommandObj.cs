using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TL_DeviceSDKCS
{
    /// <summary>
    /// Holds one named device command: its handle plus the name, id and input/output counts read
    /// once at construction.
    /// </summary>
    public class CommandObj
    {
        #region Private Members
        // to detect redundant calls
        private bool disposed = false;
        private HandleRef commandRef;

        // Command properties
        private string _name;               // custom name of the command
        private int _command_id;            // command id
        private int _num_inputs;            // number of inputs (32-bit)
        private int _num_outputs;           // number of outputs (32-bit)
        #endregion

        #region Constructors
        public CommandObj(TL_Device hDev, string commandName)
        {
            IntPtr hCommand = new IntPtr();
            DeviceService.GetCommandHandle(hDev, commandName, ref hCommand);
            // A zero handle means the command name was not found; the object is then left with a
            // default HandleRef, null Name and zero id and counts.
            if (hCommand != IntPtr.Zero)
            {
                // Initialize command handle
                commandRef = new HandleRef(this, hCommand);

                // Initialize command properties
                int strLen = 32;
                StringBuilder tmp_command_name = new StringBuilder(strLen);
                int tmp_command_id = 0;
                int tmp_num_inputs = 0;
                int tmp_num_outputs = 0;
                // CmdRef already returns the handle assigned just above, so this call sees the new
                // handle.
                Wrapper.GetCommandProperty(CmdRef, tmp_command_name, ref tmp_command_id, ref tmp_num_inputs, ref tmp_num_outputs);

                _name = tmp_command_name.ToString();
                _command_id = tmp_command_id;
                _num_inputs = tmp_num_inputs;
                _num_outputs = tmp_num_outputs;
            }
            else
            {
                CmdRef = new HandleRef();
            }
        }
        #endregion

        #region Properties
        public HandleRef CmdRef
        {
            get { return commandRef; }
            set { commandRef = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Cmd_ID
        {
            get { return _command_id; }
        }

        public int Num_Inputs
        {
            get { return _num_inputs; }
        }

        public int Num_Outputs
        {
            get { return _num_outputs; }
        }

        /// <summary>
        /// io_index is passed through unchecked; keeping it below Num_Inputs or Num_Outputs for the
        /// chosen io_type is left to the caller.
        /// </summary>
        public void GetCommandIO(_CommandIOType io_type, int io_index, out string io_name)
        {
            // The returned name is limited by this 32-character buffer, the same size used for the
            // command name.
            StringBuilder tmp_io_name = new StringBuilder(32);
            Wrapper.GetCommandIO(CmdRef, io_type, io_index, tmp_io_name);
            io_name = tmp_io_name.ToString();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only clears the managed handle reference; no native release call is made here, and
        /// calling it more than once is harmless.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // Release unmanaged resource
                CmdRef = new HandleRef();
            }
            // Set outside the check so repeated calls leave the flag true without redoing any
            // work.
            disposed = true;
        }
        #endregion

        #region Private Functions
        // PInvoke
        private class Wrapper
        {
            [DllImport("TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
                BestFitMapping = false)]
            public static extern void GetCommandProperty(HandleRef hCmd, StringBuilder command_name,
                ref int command_id, ref int num_inputs, ref int num_outputs);

            [DllImport("TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
                BestFitMapping = false)]
            public static extern void GetCommandIO(HandleRef hCmd, _CommandIOType io_type, int io_index, StringBuilder io_name);
        }
        #endregion
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TL_DeviceSDKCS
{
    /// <summary>
    /// Holds one named data array of a device: its handle plus the name, unit, type, shape and
    /// frame byte size read once at construction.
    /// </summary>
    public class ArrayObj
    {
        #region Private Members
        // to detect redundant calls
        private bool disposed = false;
        private HandleRef arrayRef;

        // Array properties
        private string _name;               // custom name of the array
        private string _unit;               // array unit
        private int _access_mode;           // 0:Read only 1:Read/write
        private int _dimensions;            // dimension of array (up to 3)
        private int _size1;                 // size in the 1st dimension
        private int _size2;                 // size in the 2nd dimension
        private int _size3;                 // size in the 3rd dimension
        private int _channels;              // number of data channels
        private int _total_bytes;           // total bytes of one data frame
        private int _bytes_per_component;   // bytes per component (number of channels)

        private _DataType _data_type = _DataType.NotApplicable;  // type of each data element
        #endregion

        #region Constructors
        /// <summary>
        /// Properties are read only here; later changes on the device are not reflected until a new
        /// ArrayObj is built.
        /// </summary>
        public ArrayObj(TL_Device hDev, string arrayName)
        {
            IntPtr hArray = new IntPtr();
            DeviceService.GetArrayHandle(hDev, arrayName, ref hArray);
            // A zero handle means the array name was not found; the object is then left with a
            // default HandleRef, null Name and Unit, and all sizes 0.
            if (hArray != IntPtr.Zero)
            {
                // Initialize array handle
                ArrayRef = new HandleRef(this, hArray);

                // Initialize array properties
                int strLen = 32;
                StringBuilder tmp_array_name = new StringBuilder(strLen);
                StringBuilder tmp_array_unit = new StringBuilder(strLen);
                StringBuilder tmp_array_data_type = new StringBuilder(strLen);
                int tmp_access_mode = 0;
                int tmp_dimensions = 0;
                int tmp_size1 = 0;
                int tmp_size2 = 0;
                int tmp_size3 = 0;
                int tmp_channels = 0;
                Wrapper.GetArrayProperty(ArrayRef, tmp_array_name, tmp_array_unit, tmp_array_data_type,
                    ref tmp_access_mode, ref tmp_dimensions, ref tmp_size1, ref tmp_size2, ref tmp_size3, ref tmp_channels);

                _name = tmp_array_name.ToString();
                _unit = tmp_array_unit.ToString();
                _access_mode = tmp_access_mode;
                _dimensions = tmp_dimensions;
                _size1 = tmp_size1;
                _size2 = tmp_size2;
                _size3 = tmp_size3;
                _channels = tmp_channels;

                // The type string must match one of these spellings exactly (case and spacing
                // included); anything else falls to NotApplicable with 0 bytes per component.
                string strType = tmp_array_data_type.ToString();
                if (strType.Equals("char"))
                {
                    _data_type = _DataType.Char;
                    _bytes_per_component = 1;
                }
                else if (strType.Equals("unsigned char"))
                {
                    _data_type = _DataType.UChar;
                    _bytes_per_component = 1;
                }
                else if (strType.Equals("short"))
                {
                    _data_type = _DataType.Short;
                    _bytes_per_component = 2;
                }
                else if (strType.Equals("unsigned short"))
                {
                    _data_type = _DataType.UShort;
                    _bytes_per_component = 2;
                }
                else if (strType.Equals("int"))
                {
                    _data_type = _DataType.Int32;
                    _bytes_per_component = 4;
                }
                else if (strType.Equals("unsigned int"))
                {
                    _data_type = _DataType.UInt32;
                    _bytes_per_component = 4;
                }
                else if (strType.Equals("float"))
                {
                    _data_type = _DataType.Float;
                    _bytes_per_component = 4;
                }
                else if (strType.Equals("double"))
                {
                    _data_type = _DataType.Double;
                    _bytes_per_component = 8;
                }
                else
                {
                    _data_type = _DataType.NotApplicable;
                    _bytes_per_component = 0;
                }
                // Sizes of 0 or 1 count as 1, so an unused dimension never zeroes the product;
                // e.g. a 512 x 512 x 0 array of unsigned short gives 512*512*1*2 = 524288 bytes.
                int dim1_Size = 1;
                int dim2_Size = 1;
                int dim3_Size = 1;
                if (_size1 > 1)
                    dim1_Size = _size1;
                if (_size2 > 1)
                    dim2_Size = _size2;
                if (_size3 > 1)
                    dim3_Size = _size3;

                // Channels are not multiplied in, and an unrecognised type string makes this 0, so
                // a zero here means the element type was not known rather than an empty array.
                _total_bytes = dim1_Size * dim2_Size * dim3_Size * _bytes_per_component;
            }
            else
            {
                // Leaves ArrayRef holding a zero handle, which callers can test to tell that the
                // lookup failed.
                ArrayRef = new HandleRef();
            }
        }
        #endregion

        #region Properties
        public HandleRef ArrayRef
        {
            get { return arrayRef; }
            set { arrayRef = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Unit
        {
            get { return _unit; }
        }

        public int AccessMode
        {
            get { return _access_mode; }
        }

        public int Dimensions
        {
            get { return _dimensions; }
        }

        public int Size1
        {
            get { return _size1; }
        }

        public int Size2
        {
            get { return _size2; }
        }

        public int Size3
        {
            get { return _size3; }
        }

        public int Channels
        {
            get { return _channels; }
        }

        public int TotalBytes
        {
            get { return _total_bytes; }
        }

        public int BytesPerComponent
        {
            get { return _bytes_per_component; }
        }

        public _DataType Type
        {
            get { return _data_type; }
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
                ArrayRef = new HandleRef();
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
            /// <summary>
            /// Ansi marshalling with best-fit mapping turned off means characters without an exact
            /// ANSI equivalent are not silently substituted.
            /// </summary>
            [DllImport("TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
                BestFitMapping = false)]
            public static extern void GetArrayProperty(HandleRef hArray, StringBuilder array_name, StringBuilder array_unit, StringBuilder array_data_type,
                ref int access_mode, ref int dimensions, ref int size1, ref int size2, ref int size3, ref int channels);
        }
        #endregion
    }
}

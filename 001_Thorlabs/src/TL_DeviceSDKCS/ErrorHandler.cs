/*
 * Turns the native error status of a handle into exceptions. GetError asks the native library for
 * the status code and its text, and ThrowException raises a tlException for any code other than
 * NoError. DeviceService calls ThrowException after most native calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TL_DeviceSDKCS
{
    public class ErrorHandler
    {
        //  GetError private 
        static _ErrorStatus GetError(HandleRef hObj, out string strBuffer)
        {
            // The native side is told it may write StringLength characters, which is 512 unless
            // changed.
            var buffer = new StringBuilder(DotNetWrapper.StringLength);
            var bufferSize = DotNetWrapper.StringLength;
            var retVal = Wrapper.GetError(hObj, buffer, bufferSize);

            strBuffer = buffer.ToString();

            return retVal;
        }

        //	Exception Handling
        public static void ThrowException(HandleRef hObj, string message)
        {
            string errorMessage;
            var errorCode = GetError(hObj, out errorMessage);
            // The caller's text is appended to the device message. Every DeviceService call passes
            // an empty string, so the exception text is the device's message alone.
            if (errorCode != _ErrorStatus.NoError)
                throw new tlException(errorMessage + message, errorCode);
        }

        private class Wrapper
        {
            [DllImport(@"TL_DeviceSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
            public static extern _ErrorStatus GetError(HandleRef obj_handle, StringBuilder info_buffer, int info_buffer_size);
        }
    }
}

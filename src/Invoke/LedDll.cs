/*
 * Declares P/Invoke entry points into the native GmLedLib.dll, using the cdecl convention and
 * exact export names. Both return a uint status that LedApi treats as success only when it is 0.
 * The DLL is resolved at the first call, so it must be on the search path by then.
 */
using System.Runtime.InteropServices;

namespace Mouse_Firmware_Multiple_Update.Invoke
{
    /// <summary>
    /// Holds only declarations; LedApi wraps them with logging and exception handling.
    /// </summary>
    public class LedDll
    {
        /// <summary>
        /// The DLL is loaded by file name alone, so the usual Windows DLL search, which starts with
        /// the application directory, finds it.
        /// </summary>
        private const string ModuleName = "GmLedLib.dll";

        /// <summary>
        /// 初始化GvLed控制器，在所有操作之前需要首先调用这个函数进行控制器初始化。此功能目前不提供外部使用，软件在启动或使用前会自动调用此函数进行初始化。
        /// </summary>
        /// <param name="iDeviceCount">[out]输出检测到的设备数量</param>
        /// <param name="iDeviceIdArray">[out]输出检测到的每个设备的LedID，此数组每个固定4字节</param>
        /// <param name="iInitType">[in]取值，{0}表示仅初始化显卡设备，{1}表示仅初始化铭瑄显卡，{2}表示仅初始化键盘鼠标等外设设备，{3}表示仅初始化智能产品，{4}表示初始化所有设备</param>
        /// <param name="iK7InitLater">[in]取值{1}表示延迟初始化华硕K7键盘，挂钩键盘成功后仅代表挂钩成功，挂钩成功后仍需要等待才能枚举出所有的设备，正常需要等待5秒左右，等待超时则不能枚举出所有的设备；取{0},表示沿用之前GvLedInitial/GvLedInitial2的逻辑，挂钩键盘成功后等待最大5秒超时将不能枚举出所有的设备。</param>
        /// <returns>
        /// 返回此函数执行结果是否成功；可能的错误原因为GvDisplay.dll/GvIntelI2c.dll释放失败，访问磁盘权限不足等
        /// </returns>
        [DllImport(ModuleName, EntryPoint = "dllexp_GvLedInitial2", ExactSpelling = true, CallingConvention = (CallingConvention.Cdecl))]
        public static extern uint GvLedInitial2(ref int iDeviceCount, int[] iDeviceIdArray, int iInitType, int iK7InitLater);

        /// <summary>
        /// 获取指定的Ledid的设备的固件版本
        /// </summary>
        /// <param name="nDeviceLedId">[in]设备的LedID</param>
        /// <param name="iMajorVersion">[in]设备固件版本的第一位标识，出参数</param>
        /// <param name="iMinorVersion">[in]设备固件版本的第二位标识，出参数</param>
        /// <returns></returns>
        [DllImport(ModuleName, EntryPoint = "dllexp_GvLedGetDeviceFWVersion", ExactSpelling = true, CallingConvention = (CallingConvention.Cdecl))]
        public static extern uint GvLedGetDeviceFWVersion(int nDeviceLedId, ref int iMajorVersion, ref int iMinorVersion);
    }   
}

/*
 * Wraps the two native LED-library calls so that failures are logged and turned into plain return
 * values instead of exceptions. Init must succeed first, and the IDs it collects are then passed
 * one at a time to GetDeviceFWVersion.
 */
using Mouse_Firmware_Multiple_Update.Invoke;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Mouse_Firmware_Multiple_Update.Model;
using Mouse_Firmware_Multiple_Update.Common;

namespace Mouse_Firmware_Multiple_Update.Api
{
    class LedApi
    {
        /// <summary>
        /// 初始化GvLed控制器（初始化所有设备），并获取检测到的每个设备的LedID
        /// </summary>
        /// <param name="lstDeviceLedId">[out]输出检测到的每个设备的LedID</param>
        /// <returns>
        /// 返回初始化是否成功
        /// </returns>
        [HandleProcessCorruptedStateExceptions]//此特性可以捕获非托管代码的异常
        public static bool Init(ref List<int> lstDeviceLedId)
        {
            try
            {
                int iDeviceCount = 0;                                               //设备LED期间的数量
                // The native call writes IDs into this caller-owned buffer of 100 entries, and
                // only the first iDeviceCount of them are copied out below.
                int[] iDeviceIdArray = new int[100];                                //每个设备的ledid
                int iInitType = 4;                                                  //初始化类型

                // Per the values documented on LedDll.GvLedInitial2, 4 selects every device class
                // and 1 selects the delayed keyboard initialization mode. Any nonzero status
                // counts as failure.
                UInt32 result = LedDll.GvLedInitial2(ref iDeviceCount, iDeviceIdArray, iInitType, 1);//初始化设备

                if (result != 0) {
                    LogUtil.Error("Mouse_Firmware_Upadate.Api", "Init GvLedInitial2 fail");
                    return false;
                }


                //获取每个设备的LedId
                for (int i = 0; i < iDeviceCount; i++) {
                    // IDs are appended, so entries already in the caller's list stay in front. On
                    // any failure nothing is added.
                    lstDeviceLedId.Add(iDeviceIdArray[i]);
                }


                return true;

            }
            catch (Exception e)
            {
                LogUtil.Error("Mouse_Firmware_Upadate.Api", "Init fail:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取指定的Ledid的设备的固件版本
        /// </summary>
        /// <param name="deviceLedId">设备的LedID</param>
        /// <returns>
        /// 成功：返回固件版本 （如：1.5）
        /// 失败：返回0.0
        /// </returns>
        [HandleProcessCorruptedStateExceptions]//此特性可以捕获非托管代码的异常
        public static string GetDeviceFWVersion(int deviceLedId)
        {
            try
            {

                int iMajorVersion = 0;                                      //设备固件版本的第一位标识
                int iMinorVersion = 0;                                      //设备固件版本的第二位标识

                UInt32 result = LedDll.GvLedGetDeviceFWVersion(deviceLedId, ref iMajorVersion, ref iMinorVersion);
                if (result != 0)
                {
                    LogUtil.Error("ucMouse.DeviceApi", "GetDeviceFWVersion GvLedGetDeviceFWVersion fail");
                    return "0.0";
                }


                 // Example: major 1 and minor 9 give "1.9", and MainWindow prefixes "F" to get
                 // "F1.9". Both failure paths return "0.0", which looks the same as a device that
                 // really reports 0.0.
                 return iMajorVersion.ToString() + "." + iMinorVersion.ToString();
            }
            catch (Exception e)
            {
                LogUtil.Error("ucMouse.DeviceApi", "GetDeviceFWVersion fail ledId:" + deviceLedId.ToString() + " error:" + e.Message);
                return "0.0";
            }
        }
    }

}

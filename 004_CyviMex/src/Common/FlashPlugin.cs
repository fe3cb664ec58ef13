/*
 * Detects the plugin from the registry: it counts as installed when its key opens under
 * HKEY_LOCAL_MACHINE, and the version is that key's CurrentVersion value as text, or an empty
 * string when the key is absent.
 */
using System;
using Microsoft.Win32;

namespace CyviMex.Common
{
    class FlashPlugin
    {
        public static bool IsInstalled()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer");

            if (regKey != null)
            {
                //Flash Player が入っている
                return true;
            }

            //Flash Player が入っていない
            return false;
        }

        public static string GetFlashPlayerVersionString()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer");

            if (regKey != null)
            {
                //Flash Player のバージョンを取得
                return (Convert.ToString(regKey.GetValue("CurrentVersion")));
            }

            return string.Empty;
        }

    }
}

/*
 * Builds a machine-bound licence string from hardware identifiers read through WMI. It takes the
 * first processor's ID and the volume serial of the first ready fixed drive, mixes pieces of them
 * into a key, and encrypts the key's UTF-8 bytes with the caller's serial key. The encrypted bytes
 * are then rendered as a string with ByteArrayToString. If either lookup fails, random text
 * replaces that value, so the licence then changes from call to call.
 */
namespace LansaNix.Framework.CFDi.Engine
{
    using System;
    using System.Management;
    using System.Text;
    using System.Security.Cryptography;
    using LansaNix.Framework.CFDi.Common.Utils;
    using LansaNix.Framework.CFDi.Engine.Client;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;
    using PS_Factura_Common.Crypto;
    using System.Runtime.InteropServices;
    using System.IO;


    public class LicenciaGenerator
    {
        [ComVisible(true)]
        public string GenerarLicencia(string serialKey)
        {
            string volumenSerial = GetVolumenSerial(GetHardDrive());
            string cpuID = GetCPUID();

            // Pads IDs of 16 or fewer characters with '0' so the substrings below stay in range;
            // for example, a 10-character ID gains six zeros. Longer IDs are used unchanged.
            if (cpuID.Length <= 16)
            {
                cpuID = cpuID.PadRight(16, '0');            
            }

            // For the ID "ABCDEFGHIJKLMNOP" and the volume serial V, the key is "NOP" + "BCDE" + V
            // + "EFGH". The character at index 4 is used twice, and for longer IDs Substring(13)
            // takes everything from index 13 on.
            string Key = cpuID.Substring(13) + cpuID.Substring(1, 4) + volumenSerial + cpuID.Substring(4, 4);

            PS_Factura_Common.Crypto.Utils PSUtils = new PS_Factura_Common.Crypto.Utils();
            string Licencia = LansaNix.Framework.CFDi.Common.Utils.Utils.ByteArrayToString(PSUtils.Encrypt(Encoding.UTF8.GetBytes(Key), serialKey));
            return Licencia;
        }

        /// <summary>
        /// Returns the drive letter only, or an empty string when no drive is both ready and fixed.
        /// </summary>
        private string GetHardDrive()
        {
            string letraUnidad = string.Empty;
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            for (int i = 0; i < allDrives.Length; i++)
            {
                DriveInfo currentDrive = allDrives[i];
                if (currentDrive.IsReady)
                {
                    if (currentDrive.DriveType == DriveType.Fixed)
                    {
                        letraUnidad = currentDrive.RootDirectory.Name;
                        break;
                    }
                }
            }

            // Drops two characters from a root such as "C:\", which leaves "C". GetVolumenSerial
            // adds the colon back.
            if (letraUnidad.EndsWith("\\"))
            {
                letraUnidad = letraUnidad.Substring(0, letraUnidad.Length - 2);
            }

            return letraUnidad;
        }

        private string GetVolumenSerial(string drive)
        {
            try
            {
                // For drive "C", the WMI path becomes win32_logicaldisk.deviceid="C:".
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
                if (disk != null)
                {
                    disk.Get();
                    string volumenSerial = disk["VolumeSerialNumber"].ToString();
                    disk.Dispose();
                    return volumenSerial;
                }
                else
                {
                    return GenerateRandomString();
                }
            }
            catch
            {
                return GenerateRandomString();
            }
        }

        /// <summary>
        /// Uses 20 bytes from a new unseeded Random, so no result is tied to the machine.
        /// </summary>
        private string GenerateRandomString()
        {
            Random aleatorio = new Random();
            byte[] arreglo = new byte[20];
            aleatorio.NextBytes(arreglo);
            return LansaNix.Framework.CFDi.Common.Utils.Utils.ByteArrayToString(arreglo);
        }

        private string GetCPUID()
        {
            string cpu = string.Empty;
            try
            {
                ManagementClass mc = new ManagementClass("win32_processor");             
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Takes only the first processor instance and stops, so multi-processor
                    // machines give one ID.
                    if (cpu == string.Empty)
                    {
                        cpu = mo.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch
            {
            }

            // The ID is still empty when there are no instances or the query threw.
            if (cpu == string.Empty)
            {
                cpu = GenerateRandomString();
            }

            return cpu;
        }
    }
}

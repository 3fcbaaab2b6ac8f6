using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;

namespace App
{
    public class SystemFingerprint
    {
        private static string cachedId = string.Empty;

        /// <summary>
        /// Provides a unique id based on machine hardware
        /// Note that if more than  one disk or nic exist only the first one found will
        /// be used to retrieve it's signature.  Also in dual boot or virtual environment
        /// with the same hardware, VMWare for instance, should be considered
        /// </summary>
        public static string GetFingerprint()
        {
            if (string.IsNullOrEmpty(cachedId))  // provide unique id if not already
            {
                // combine disk serial number, board serial number and MAC address.  New combo is
                // md5'd and returned in it's string form.
                cachedId = HashString(StringTable.GetStr(9014) + GetDiskId() + StringTable.GetStr(9029) + GetBoardId() + StringTable.GetStr(9048) + GetMacId());
            }
            return cachedId;
        }

        private static string HashString(string text)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(text);
            return ToHexString(md5.ComputeHash(data));
        }

        private static string ToHexString(byte[] bytes)
        {
            string result = string.Empty;
            for (int index = 0; index < bytes.Length; index++)
            {
                byte current = bytes[index];
                int code = Convert.ToInt32(current);	// get ascii code
                int low = code & 0xF;				// get low 4 bit hex
                int high = code >> 0x4 & 0xF;		// get high 4 bit hex
                if (high > 9)
                    result += ((char)(high - 10 + 65)).ToString(); // convert to corresponding hex
                else
                    result += high.ToString();				   // convert to corresponding hex
                if (low > 9)
                    result += ((char)(low - 10 + 65)).ToString(); // convert to corresponding hex
                else
                    result += low.ToString();				   // convert to corresponding hex
                if ((index + 1) != bytes.Length && ((index + 1) % 2) == 0)  // add a dash every 2 bytes
                {
                    result += StringTable.GetStr(9067);                         // add dash to serial
                }
            }
            return result;
        }

        private static string QueryWmi(string wmiClass, string property)
        {	// utility function to retrieve WMI settings
            string result = "";
            ManagementClass management = new ManagementClass(wmiClass);
            ManagementObjectCollection instances = management.GetInstances();
            foreach (System.Management.ManagementObject instance in instances)		// examine all objects in query
            {
                // we want only the first one to match
                if (result == "")
                {
                    try
                    {
                        // could be property does not exist and cause exception
                        // if that is the case just eat the exception as we want to find data only in
                        // a specific pair
                        result = instance[property].ToString();	// set result
                        break;				// break from loop, we found it
                    }
                    catch { }// eat the exception and move on
                }
            }
            // return value
            return result;
        }

        private static string GetDiskId()
        {	// retrieve hard disk serial or simulated data if none
            string id = QueryWmi(StringTable.GetStr(9079), StringTable.GetStr(9110)); // retrieve serial of machine HDD, in essence its id
            if (id == "")  // someting went wrong
            {
                // try to return at least c drive id before resorting to simulation
                id = QueryWmi(StringTable.GetStr(9079), StringTable.GetStr(9127));
                if (id == "")
                {
                    // the hash drive serial seam to be disabled, resort to physical memory serial
                    // and simulation as last resorts
                    id = QueryWmi(StringTable.GetStr(9079), StringTable.GetStr(9150)); // get the serial to the physical memory usually more unique
                    if (id == "")	// something gone wrong when retrieving serial, return a simulation
                        id = QueryWmi(StringTable.GetStr(9079), StringTable.GetStr(9159));
                    id += QueryWmi(StringTable.GetStr(9079), StringTable.GetStr(9184));		// add the volume id of C drive
                }
            }
            return id;
        }

        private static string GetBoardId()
        {	// retrieve mainboard serial or simulation if none
            return QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9159)) + QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9232)) +
                QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9267)) + QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9304)) +
                QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9329)) + QueryWmi(StringTable.GetStr(9211), StringTable.GetStr(9352));
        }

        private static string GetMacId()
        {   // retrieve mac-id
            string id = QueryWmi(StringTable.GetStr(9449), StringTable.GetStr(9398)) + QueryWmi(StringTable.GetStr(9449), StringTable.GetStr(9159)) +
                QueryWmi(StringTable.GetStr(9449), StringTable.GetStr(9150)) + QueryWmi(StringTable.GetStr(9449), StringTable.GetStr(9304));
            return id;
        }
    }
}

/*
 * Makes a short random code from a new GUID: its 16 bytes become 24 base64 characters ending in
 * "==", and removing =, + and / leaves at most 22.
 */
using System;

namespace GALRANIA.Flight.EmailService.API.Utility
{
    public class RandomGenerators
    {
        public static string GetNewCode()
        {
            var g = Guid.NewGuid();
            string m = Convert.ToBase64String(g.ToByteArray());
            m = m.Replace("=", "");
            m = m.Replace("+", "");
            m = m.Replace("/", "");
            return m;
        }
    }
}

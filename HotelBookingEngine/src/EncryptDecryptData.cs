/*
 * Converts text to Base64 of its UTF-8 bytes and back; Decode throws a FormatException when the
 * input is not valid Base64.
 */
using System;
using System.Text;

namespace HotelBookingEngine
{
    public static class EncryptDecryptData
    {
        public static string Encode(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        }

        public static string Decode(string data)
        {
            byte[] btData = Convert.FromBase64String(data);
            return Encoding.UTF8.GetString(btData);
        }
    }
}

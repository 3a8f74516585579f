/*
 * Holds process-wide login values that every log document copies when it is built.
 */
using System.Security.Cryptography;
using System.Web;
using System.Xml.Serialization;

namespace Core
{
    public static class GlobalInfo
    {
        public static int AccessCode;

        public static string UserName;

        public static string Password;
    }
}

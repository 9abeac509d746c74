using System;
using BaseLibrary;
using Microsoft.Win32;

namespace InternalLibrary
{
    /// <summary>
    /// The user's consent to the licence agreement, remembered in the current user's registry.
    /// </summary>
    public class RegistryEulaProvider : IEulaProvider
    {
        private const string KeyPath = @"Software\TfsTools";
        private const string ValueName = "EulaAccepted";
        private const string EulaUrl = "http://tfstools.example/eula";

        public bool HasUserGivenConsent()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
            {
                return key != null && Convert.ToInt32(key.GetValue(ValueName, 0)) == 1;
            }
        }

        public void RememberUserHasGivenConsent()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Asks on the console; only "y" or "yes" is a yes, and no answer at all is a no.
        /// </summary>
        public bool ShowConsentUI()
        {
            Console.WriteLine("This tool is licensed under the TFS Tools licence agreement: " + EulaUrl);
            Console.Write("Do you accept the licence agreement? (y/n) ");
            string answer = Console.ReadLine();
            Console.WriteLine();

            answer = answer == null ? string.Empty : answer.Trim();
            return string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}

using System;
using System.Collections.Generic;

namespace Device_Discovery
{
    /// <summary>
    /// The passwords tried on a device, in the order they were added.
    /// </summary>
    public class PasswordList
    {
        private List<string> passwords = new List<string>();

        public void Add(string password)
        {
            passwords.Add(password);
        }

        public int GetCount()
        {
            return passwords.Count;
        }

        public string Get(int index)
        {
            return passwords[index];
        }
    }
}

/*
 * Static helpers for a UDP discovery protocol: regex checks and byte/string conversions for
 * addresses and ids, builders for reboot, DHCP and static-address packets, MD5 challenge digests,
 * and one send-and-receive call to a multicast group. Every packet starts with the device cookie
 * and grows through byteAppend; the password variants then write the count of bytes after the
 * first eight into byte 7. sendMessage turns the first reply into a Device, which callers pass to
 * the next step. Account details, read from a file found through the registry, drive a web
 * registration whose reply webRegister shows to the user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Device_Discovery
{
    /**
     * Store various utility functions
     */
    static class Util
    {

        /**
         * check if ip syntax is correct
         */
        public static bool isIP(String ip)
        {
            bool correct = true;
            Regex regex = new Regex(@"^(([01]?\d\d?|2[0-4]\d|25[0-5])\.){3}([01]?\d\d?|25[0-5]|2[0-4]\d)$");

            if (!regex.IsMatch(ip))
                correct = false;

            return correct;
        }

        /**
         * check if mac syntax is correct
         */
        public static bool isMAC(string mac)
        {
            bool correct = true;
            // Six pairs of hex digits in either case, separated only by colons; dashes, or a byte
            // written as one digit, fail.
            Regex regex = new Regex(@"^([0-9a-fA-F][0-9a-fA-F]:){5}([0-9a-fA-F][0-9a-fA-F])$");

            if (!regex.IsMatch(mac))
                correct = false;

            return correct;
        }

        /**
         * check if imei syntax is correct
         */
        public static bool isIMEI(string imei)
        {
            bool correct = true;
            // Exactly fifteen decimal digits, the length getIdFromImei expects; no checksum is
            // verified.
            Regex regex = new Regex(@"^(([0-9]){15})$");

            if (!regex.IsMatch(imei))
                correct = false;

            return correct;
        }

        /**
         * check if id syntax is correct
         */
        public static bool isID(string id)
        {
            bool correct = true;
            // Four groups of eight hex digits joined by dashes, the form produced by idFormat,
            // getIdFromMac and getIdFromImei.
            Regex regex = new Regex(@"^(([0-9a-fA-F]){8}-){3}(([0-9a-fA-F]){8})$");

            if (!regex.IsMatch(id))
                correct = false;

            return correct;
        }

        /**
         * format ip addresses from byte[] to string
         */
        public static string ipFormat(byte[] data)
        {
            string ip = data[0].ToString();

            for (int i = 1; i < 4; i++)
            {
                ip += "." + data[i].ToString();
            }

            return ip;
        }

        /**
         * format mac addresses from byte[] to string
         */
        public static string macFormat(byte[] data)
        {
            // Uses only the first six bytes, as two-digit upper-case hex, so the result always
            // passes isMAC.
            string mac = data[0].ToString("X2");

            for (int i = 1; i < 6; i++)
            {
                mac += ":" + data[i].ToString("X2");
            }

            return mac;
        }

        /**
         * format id from byte[] to string
         */
        public static string idFormat(byte[] data)
        {
            string message = "";

            // Each byte becomes two hex digits; the inserts below then split a 16-byte array's 32
            // digits into four groups of eight. Each insert position counts the dashes already
            // added: 8, then 8+1+8 = 17, then 17+1+8 = 26. Fewer than 12 bytes make the last
            // insert throw, and other lengths give an uneven last group.
            for (int i = 0; i < data.Length; i++)
                message += data[i].ToString("X2");
            message = message.Insert(8, "-");
            message = message.Insert(17, "-");
            message = message.Insert(26, "-");

            return message;
        }

        /**
         * format ip addresses from string to byte[]
         */
        public static byte[] ipToByte(String ip)
        {
            byte[] data = new byte[4];
            int startIndex = 0;
            int endIndex;

            for (int i = 0; i < 3; i++)
            {
                endIndex = ip.IndexOf(".", startIndex) - startIndex;
                data[i] = Convert.ToByte(int.Parse(ip.Substring(startIndex, endIndex)));
                startIndex = startIndex + (endIndex + 1);
            }
            data[3] = Convert.ToByte(int.Parse(ip.Substring(startIndex)));

            return data;
        }

        /**
         * Return a UDP reboot message for a given device
         */
        public static byte[] getRebootMsg(Device dev)
        {
            // Variant without a password: cookie, command code 0x0005, a fixed two-byte version,
            // the MAC bytes and a trailing zero byte. Unlike the password variants, it does not
            // rewrite byte 7.
            byte[] message = new byte[0];
            byte[] rebootCode = new byte[2] { 0x0, 0x5 };
            byte[] version = new byte[2] { 0x0, 0x7 };
            byte[] submask = new byte[1] { 0x0 };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, rebootCode);
            message = byteAppend(message, version);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, submask);

            return message;
        }

        /**
         * Return a UDP reboot message with user password without challenge response
         */
        public static byte[] getRebootMsg(Device dev, byte[] password, bool encrypted)
        {
            byte[] pass = password;
            byte[] message = new byte[0];
            byte[] rebootCode = new byte[2] { 0x0, 0x5 };
            byte[] version = new byte[2] { 0x00, 0x00 };

            // The length must fit one byte, so Convert.ToByte throws OverflowException for
            // passwords over 255 bytes. Encrypted callers pass a 16-byte MD5 digest here.
            byte[] pass_length = new byte[1] { Convert.ToByte(pass.Length) };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, rebootCode);
            message = byteAppend(message, version);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, pass_length);
            message = byteAppend(message, pass);

            // Encrypted requests add two tagged fields after the password: the device version and
            // vendor GUID, both taken from the fresh reply.
            if (encrypted)
            {
                byte[] vendor_version = new byte[2] { 0x14, 0x02 };
                message = byteAppend(message, vendor_version);
                message = byteAppend(message, dev.getVersion());
                byte[] guid_version = new byte[2] { 0x15, 0x10 };
                message = byteAppend(message, guid_version);
                message = byteAppend(message, dev.getVendorGuid());
                
            }

            // Overwrites the cookie's byte 7 with the count of bytes after the 8-byte header, the
            // rule the fixed v2 cookie also follows (36 bytes, 0x1C = 28). A message longer than
            // 263 bytes overflows Convert.ToByte and throws.
            message[7] = Convert.ToByte(message.Length - 8);
            return message;
        }

        /**
         * Return a UDP DHCP message for a given device
         */
        public static byte[] getDhcpMsg(Device dev, int mode)
        {
            // Same layout as the plain reboot packet, but with the DHCP code and a mode byte
            // before the MAC; a mode outside 0-255 makes ToByte throw.
            byte[] message = new byte[0];
            byte[] dhcpCode = new byte[2] { 0x00, 0x07 };
            byte[] version = new byte[2] { 0x00, 0x08 };
            byte[] modeByte = new byte[1] { Convert.ToByte(mode) };
            byte[] submask = new byte[1] { 0x0 };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, dhcpCode);
            message = byteAppend(message, version);
            message = byteAppend(message, modeByte);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, submask);

            return message;
        }

        /**
         * Return a UDP DHCP message with user password and without challenge response
         */
        public static byte[] getDhcpMsg(Device dev, int mode, byte[] password, bool encrypted)
        {
            byte[] pass = password;
            byte[] message = new byte[0];
            byte[] dhcpCode = new byte[2] { 0x00, 0x07 };
            byte[] version = new byte[2] { 0x00, 0x00 };
            // Password_window always passes mode 1 here.
            byte[] modeByte = new byte[1] { Convert.ToByte(mode) };
            byte[] pass_length = new byte[1] { Convert.ToByte(pass.Length) };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, dhcpCode);
            message = byteAppend(message, version);
            message = byteAppend(message, modeByte);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, pass_length);
            message = byteAppend(message, pass);


            if (encrypted)
            {
                byte[] vendor_version = new byte[2] { 0x14, 0x02 };
                message = byteAppend(message, vendor_version);
                message = byteAppend(message, dev.getVersion());
                byte[] guid_version = new byte[2] { 0x15, 0x10 };
                message = byteAppend(message, guid_version);
                message = byteAppend(message, dev.getVendorGuid());
            }

            // Written after every append so that it counts all the fields, including the optional
            // encrypted ones.
            message[7] = Convert.ToByte(message.Length - 8);
            return message;
        }

        /**
         * Return a UDP static IP address modification message
         */
        public static byte[] getStaticMsg(Device dev, string new_ip, string new_submask, string new_gateway)
        {
            // The three addresses are converted with ipToByte and placed before the MAC, four
            // bytes each, in the order ip, submask, gateway; malformed address strings throw here.
            byte[] message = new byte[0];
            byte[] iapCode = new byte[2] { 0x00, 0x03 };
            byte[] version = new byte[2] { 0x00, 0x13 };
            byte[] iapByte = ipToByte(new_ip);
            byte[] submaskByte = ipToByte(new_submask);
            byte[] gatewayByte = ipToByte(new_gateway);
            byte[] submask = new byte[1] { 0x0 };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, iapCode);
            message = byteAppend(message, version);
            message = byteAppend(message, iapByte);
            message = byteAppend(message, submaskByte);
            message = byteAppend(message, gatewayByte);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, submask);

            return message;
        }

        /**
         * Return a UDP static IP address modification message with user password without challenge response
         */
        public static byte[] getStaticMsg(Device dev, string new_ip, string new_submask, string new_gateway, byte[] password, bool encrypted)
        {
            byte[] message = new byte[0];
            byte[] iapCode = new byte[2] { 0x00, 0x03 };
            // The password variants send version bytes 0x0000, while the plain builders use fixed
            // non-zero values.
            byte[] version = new byte[2] { 0x00, 0x00 };
            byte[] iapByte = ipToByte(new_ip);
            byte[] submaskByte = ipToByte(new_submask);
            byte[] gatewayByte = ipToByte(new_gateway);
            byte[] pass = password;
            byte[] pass_length = new byte[1] { Convert.ToByte(pass.Length) };

            message = byteAppend(message, dev.getCookie());
            message = byteAppend(message, iapCode);
            message = byteAppend(message, version);
            message = byteAppend(message, iapByte);
            message = byteAppend(message, submaskByte);
            message = byteAppend(message, gatewayByte);
            message = byteAppend(message, dev.getMacB());
            message = byteAppend(message, pass_length);
            message = byteAppend(message, pass);

            if (encrypted)
            {
                byte[] vendor_version = new byte[2] { 0x14, 0x02 };
                message = byteAppend(message, vendor_version);
                message = byteAppend(message, dev.getVersion());
                byte[] guid_version = new byte[2] { 0x15, 0x10 };
                message = byteAppend(message, guid_version);
                message = byteAppend(message, dev.getVendorGuid());
            }

            // Same length rule as the other password builders; the twelve address bytes count
            // toward the 255-byte limit.
            message[7] = Convert.ToByte(message.Length - 8);
            return message;
        }

        /**
         * Return the Xbee id from a given mac address
         */
        public static string getIdFromMac(string mac)
        {
            // Needs twelve hex digits once the colons are removed. The first six form the start of
            // the third group, followed by FF, and the last six close the fourth group after FF.
            // Example: "AA:BB:CC:11:22:33" gives "00000000-00000000-AABBCCFF-FF112233",
            // upper-cased so it passes isID.
            string id = mac.Replace(":", "");
            string result = "00000000-00000000-" + id.Substring(0, 6) + "FF-FF" + id.Substring(6, 6);

            return result.ToUpperInvariant();
        }

        /**
         * Return the Xbee id from a given imei
         */
        public static string getIdFromImei(string imei)
        {
            // Pads the first seven digits with a leading zero so both last groups have eight
            // characters: "123456789012345" gives "00000000-00000000-01234567-89012345". Input
            // shorter than seven characters throws, and lengths other than 15 give an uneven last
            // group.
            string result = "00000000-00000000-0" + imei.Substring(0, 7) + "-" + imei.Substring(7);
            return result;
        }

        /**
         * Translate the byte version of the DHCP Mode to a string
         */
        public static string dhcpMode(byte[] data)
        {
            string result = "";

            // Only a first byte of 1 means DHCP; every other value, including 0, is reported as
            // Static.
            if (data[0].ToString().Equals("1"))
                result = "DHCP";
            else
                result = "Static";

            return result;
        }

        /**
         * Encode a string to Base64
         */
        public static string Base64_Encode(string str)
        {
            // UTF-8 here matches the decoding in Base64_Decode, so non-ASCII text survives the
            // round trip.
            byte[] encode = System.Text.Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(encode);
        }

        /**
         * Decode a Base64 string
         */
        public static string Base64_Decode(string str)
        {
            try
            {
                // Invalid Base64 or a null argument yields an empty string instead of an
                // exception.
                byte[] decode = Convert.FromBase64String(str);
                return System.Text.Encoding.UTF8.GetString(decode);
            }
            catch
            {
                return "";
            }
        }

      
       
        /**
         * Compute a variable in order to encrypt the user password
         */
        public static byte[] MD5Encrypt(string password, Device d, int operation_code)
        {

            // The digest input is: challenge, ASCII password, two-byte operation code, an extra
            // 0x01 for code 7 only, MAC bytes and a final 0x10. The code must match the command
            // being sent; the callers use 5 for reboot and 7 for DHCP. ASCII encoding turns
            // non-ASCII characters into '?', so they all hash alike.
            byte[] MD5array = System.Text.Encoding.ASCII.GetBytes(password);
            byte[] op_code_array = new byte[2] { 0x0, Convert.ToByte(operation_code) };
            byte[] unknown_array = new byte[1] { 0x01 };
            // 0x10 is 16, the length of the MD5 digest that is later sent as the password field.
            byte [] actual_MD5_length = new byte[1]{ 0x10};
            byte[] digestString = new byte[0];
            
            digestString = Util.byteAppend(digestString, d.getChallenge());
            digestString = Util.byteAppend(digestString, MD5array);
            digestString = Util.byteAppend(digestString, op_code_array);
            if(operation_code == 7)
                digestString = Util.byteAppend(digestString, unknown_array);
            digestString = Util.byteAppend(digestString, d.getMacB());
            digestString = Util.byteAppend(digestString, actual_MD5_length);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // ComputeHash returns 16 bytes, so the password length byte in the outgoing packet is
            // always 16 on the encrypted path.
            digestString = md5.ComputeHash(digestString);

            return digestString;
        }

        /**
         * Compute a variable in order to encrypt the user password, SPECIAL CASE FOR NETWORK CONFIG WHERE THE IP ADDR ARE ADDED
         */
        public static byte[] MD5Encrypt(string password, Device d, int operation_code, string ip_addr, string submask_addr, string gateway_addr)
        {

            // Differs from the other overload in two ways: the 0x01 byte is never added, and the
            // three new addresses, four bytes each, sit between the op code and the MAC. Example
            // for code 3: challenge + password + {0x00,0x03} + 12 address bytes + MAC + 0x10. The
            // strings must be the same ones given to getStaticMsg.
            byte[] digestString = new byte[0];
            byte[] MD5array = System.Text.Encoding.ASCII.GetBytes(password);
            byte[] op_code_array = new byte[2] { 0x0, Convert.ToByte(operation_code) };
            byte[] actual_MD5_length = new byte[1] { 0x10 };
            byte[] ip_addr_array = ipToByte(ip_addr);
            byte[] submask_addr_array = ipToByte(submask_addr);
            byte[] gateway_addr_array = ipToByte(gateway_addr);

            digestString = Util.byteAppend(digestString, d.getChallenge());
            digestString = Util.byteAppend(digestString, MD5array);
            digestString = Util.byteAppend(digestString, op_code_array);
            digestString = Util.byteAppend(digestString, ip_addr_array);
            digestString = Util.byteAppend(digestString, submask_addr_array);
            digestString = Util.byteAppend(digestString, gateway_addr_array);
            digestString = Util.byteAppend(digestString, d.getMacB());
            digestString = Util.byteAppend(digestString, actual_MD5_length);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            digestString = md5.ComputeHash(digestString);

            return digestString;
        }


        /**
         * Return a Fentetor open format cookie
         */
        public static byte[] getFentetorCookie()
        {
            // Fixed 14-byte request: byte 7 holds 6, the number of bytes after the first eight,
            // and those six bytes are all 0xFF.
            byte[] cookie = new byte[14] { 68, 73, 71, 73, 0x00, 0x01, 0x00, 0x06, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            return cookie;
        }
        
        /**
         * return a UDP v1 cookie
         */
        public static byte[] getDvktCookie()
        {
            // Same layout as the cookie above, with a different four-byte signature.
            byte[] cookie = new byte[14] { 68, 86, 75, 84, 0x00, 0x01, 0x00, 0x06, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            return cookie;
        }

        /**
         * return a UDP v2 request cookie with options requested
         */
        public static byte[] getDvktV2Cookie()
        {
            // 36 bytes: an 8-byte header whose byte 7 is 0x1C (28 bytes follow), six 0xFF bytes in
            // the slot the Device overload fills with a MAC, then two fields that start with the
            // same 0x14 0x02 and 0x15 0x10 prefixes the encrypted builders append.
            byte[] cookie = new byte[36]{0x44, 0x56, 0x4B, 0x54,  
                                         0x00, 0x01, 
                                         0x00, 0x1C, 
                                         0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                                         0x14, 0x02, 0x02, 0x00,
                                         0x15, 0x10, 0xBF, 0x6D, 0xB4, 0x09, 0xC8, 0x3D, 0x44, 0xA3, 0xA3, 0x6D, 0x21, 0x79, 0x7D, 0x2F, 0x73, 0xF9};
            return cookie;
        }

        /**
         * this is a dvktV2 cookie build from an open format cookie already received
         */
        public static byte[] getDvktV2Cookie(Device d)
        {
            byte[] cookie = new byte[36]{0x44, 0x56, 0x4B, 0x54,  
                                         0x00, 0x01, 
                                         0x00, 0x1C, 
                                         0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                                         0x14, 0x02, 0x02, 0x00,
                                         0x15, 0x10, 0xBF, 0x6D, 0xB4, 0x09, 0xC8, 0x3D, 0x44, 0xA3, 0xA3, 0x6D, 0x21, 0x79, 0x7D, 0x2F, 0x73, 0xF9};
            // Copies the first six MAC bytes into offsets 8-13 so the request names one device
            // instead of six 0xFF bytes; a shorter MAC array throws.
            byte[] mac = d.getMacB();

            for (int i = 0; i < 6; i++)
                cookie[i+8] = mac[i];

            return cookie;
        }

        /**
         * register the device with iFentetor web service
         */
        public static String sendRegister(Device d)
        {
            // mac from device or id from mac
            String device_id;
            // Uses the id from getEdpDevid when it is non-empty; otherwise the id is derived from
            // the MAC with getIdFromMac.
            if (d.getEdpDevid().Length > 0)
                device_id = d.getEdpDevid();
            else
                device_id = Util.getIdFromMac(d.getMac());

            // account informations
            String host = "";
            String username = "";
            String password = "";
            string path = RegistryHelper.getIdigiPath();
            

            try
            {
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                String line = "";
                if ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("IP="))
                        host = line.Remove(0, 3);
                    else if (line.StartsWith("Server="))
                        host = line.Remove(0, 7);

                    String user = sr.ReadLine();
                    String pass = sr.ReadLine();

                    username = user.Remove(0, 5);
                    password = Util.Base64_Decode(pass.Remove(0, 9));

                }
                sr.Close();
                fs.Close();
            }
            catch { }

            Stream stream = null;
            System.Net.WebResponse resp = null;
            try
            {
                // create account info; the credentials go over https only
                System.Net.WebRequest req = System.Net.WebRequest.Create ("https://" + host + "/ws/DeviceCore ");
                // An empty host makes Create or the request fail, and that exception text becomes
                // the return value.
                req.Method = "POST";
                req.Credentials = new System.Net.NetworkCredential(username, password);

                // write request
                String strPost = "<DeviceCore><devConnectwareId>" + device_id + "</devConnectwareId></DeviceCore>";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(strPost);
                req.ContentType = "text/xml";
                req.ContentLength = buffer.Length;

                // Write data
                stream = req.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                // get response
                resp = req.GetResponse();
            }
            catch (System.Exception e)
            {
                // Errors come back as the exception message; an HTTP error's text contains the
                // status in parentheses, such as "(401)", which webRegister matches.
                return e.Message;
            }
            // Status and body are also echoed to the console; the returned body is what
            // webRegister searches for "<location>".
            Console.WriteLine(((System.Net.HttpWebResponse)resp).StatusDescription);
            stream = resp.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            String res = reader.ReadToEnd();
            Console.WriteLine(res);    
            reader.Close();
            stream.Close();
            resp.Close();

            return res;
        }

        /**
         * display a message relative to web registration
         */
        public static void webRegister(String result_code)
        {
            String result = result_code;
            String code = "";
            String message = "";
            
            // Order matters: a result containing "<location>" counts as success before any status
            // code is checked, and unmatched text, including other error codes, gets the generic
            // message.
            if (result.Contains("<location>"))
            {
                code = "Device successfully registered";
                message = "Device was successfully registered to iFentetor.";
            }
            else if (result.Contains("(400)"))
            {
                code = "Device already registered";
                message = "Couldn't complete the operation.\nError 400: Specified device is already registered.";
            }
            else if (result.Contains("(401)"))
            {
                code = "Error registering device";
                message = "There was an error trying to register the selected device:\nError 401 - Unauthorized";
            }
            else if (result.Contains("(404)"))
            {
                code = "Error registering device";
                message = "There was an error trying to register the selected device:\nError 404 - Not Found";
            }
            else
            {
                code = "Error registering device";
                message = "There was an error trying to register the selected device. Check your settings and try again.";
            }

            // The icon depends on matching the success text set above, so the two strings must
            // change together.
            if(message.Equals("Device was successfully registered to iFentetor."))
                MessageBox.Show(message, code, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(message, code, MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        /**
         * append a message to another
         */
        public static byte[] byteAppend(byte[] source, byte[] append)
        {
            // Always returns a new array and leaves both inputs untouched; builders call it once
            // per field, so each call copies everything built so far. Null arguments throw.
            byte[] result = new byte[source.Length + append.Length];

            for (int i = 0; i < source.Length; i++)
                result[i] = source[i];

            for (int i = 0; i < append.Length; i++)
                result[i + source.Length] = append[i];

            return result;
        }

        /**
         * function to send a message to the discovery multicast group and read the reply
         */
        public static Device sendMessage(byte[] message)
        {
            Device dev = null;
            // Every call opens a new socket and sends to the fixed multicast group and port; only
            // the first datagram that arrives within the 6-second receive timeout is read.
            IPEndPoint remote_endpoint = new IPEndPoint(IPAddress.Parse("224.0.5.128"),2362);
            Socket mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mySocket.ReceiveTimeout = 6000;
            // SendTo is outside the try, so send errors reach the caller, while a receive timeout
            // only gives a null result.
            mySocket.SendTo(message,remote_endpoint);
            // The Device constructor gets the whole 512-byte buffer, not just the received count,
            // so bytes after the reply are zeros.
            byte[] data = new byte[512];
            
            try{
            int receiver = mySocket.Receive(data);
                   
            if(receiver > 0){
               // Any reply is accepted, from whichever host answers first; exceptions from the
               // Device constructor are swallowed too and give null.
               dev = new Device(data);
                }
            }catch{}

            mySocket.Close();
            
            return dev;
        }



    }

    class RegistryHelper
    {
        /// <summary>
        /// Name of the account file that sendRegister reads.
        /// </summary>
        private static String file_name = "account.txt";

        public static String getIdigiPath()
        {
            String install_path = "";
            
            // When this first key exists, only the version 7 kit key is consulted; the version 6
            // kit key is checked only when the first key is absent.
            if (Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Platform Builder\\7.00") != null)
            {
                if (Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\JumpStart Kit\\WinCE7\\Fentetor JumpStart Kit for Windows Embedded Compact 7") != null)
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\JumpStart Kit\\WinCE7\\Fentetor JumpStart Kit for Windows Embedded Compact 7", RegistryKeyPermissionCheck.ReadSubTree);
                    // JSKDir holds the install directory; a missing value gives an empty string.
                    install_path = key.GetValue("JSKDir", "").ToString();                    
                    key.Close();
                }
            }
            else if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\Fentetor\\JumpStart Kit\\WinCE6\\Fentetor JumpStart Kit for Windows Embedded CE 6.0") != null)
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Fentetor\\JumpStart Kit\\WinCE6\\Fentetor JumpStart Kit for Windows Embedded CE 6.0", RegistryKeyPermissionCheck.ReadSubTree);
                install_path = (String)key.GetValue("JSKDir", "");
                key.Close();
            }

            // The account folder under the install directory is created if missing.
            if (!install_path.Equals(""))
            {
                install_path = install_path + "\\Add-ins\\iFentetor_Account";

                if (!Directory.Exists(install_path))
                    Directory.CreateDirectory(install_path);
            }

            // When no kit is found, install_path is empty, so the result is just a backslash
            // followed by the file name.
            return install_path + "\\" + file_name;

        }
    }
}

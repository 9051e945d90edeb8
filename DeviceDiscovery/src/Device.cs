/*
 * Wraps one received packet whose first eight bytes are a header, followed by records made of one
 * code byte, one length byte and that many value bytes. In the header, bytes 0-3 are returned by
 * getCookie, bytes 4-5 by getMessageType, and byte 7 holds the payload length. The constructor
 * keeps a trimmed copy of the packet. Each public getter asks existsCode whether its code is
 * present, then getIndex for the record's position, then getData for its clamped value bytes.
 * String and IPAddress getters pass those bytes to Util formatters or to ASCII decoding. An absent
 * code yields an empty array, or a one-byte zero array for a few getters.
 */
using System;
using System.Net;
using System.Text;

namespace Device_Discovery
{
    public class Device
    {
        private byte[] data;
        private int size;
        /// <summary>
        /// Offset of the first record; every byte before it is header.
        /// </summary>
        private static int start_index = 8;

        /// <summary>
        /// Keeps the 8 header bytes plus the payload length from byte 7, but never more than was
        /// received. With 100 bytes received and dat[7] = 30, size is 38; with only 20 received,
        /// size is 20. Input shorter than 8 bytes makes dat[7] throw.
        /// </summary>
        public Device(byte[] dat)
        {
            size = Math.Min(dat[7] + start_index, dat.Length);
            data = new byte[size];

            for (int i = 0; i < size; i++)
            {
                data[i] = dat[i];
            }
        }

        public byte[] getCookie()
        {
            // Copied from the first four header bytes, so callers cannot change the stored packet.
            byte[] cookie = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                cookie[i] = data[i];
            }
            return cookie;
        }

        public byte[] getMessageType()
        {
            // Bytes 4 and 5 of the header, kept in received order.
            byte[] msg = new byte[2] { data[4], data[5] };
            return msg;
        }

        /**
         * Find the index of a specific code in the Data Array.
         */
        private int getIndex(int code)
        {
            // Walks record by record, skipping the code byte, the length byte and the value: a
            // record at 8 with length 6 moves the walk to 16. Returns the first matching position,
            // or a position at or past size - 1 when the code is absent, which is why callers
            // check existsCode first. The ToString comparison matches the byte and the int by
            // numeric value for codes 0-255.
            int iter = start_index;
            int length;
            // Stopping before size - 1 keeps data[iter + 1] inside the array when the length is
            // read.
            while (iter < size - 1 && !data[iter].ToString().Equals(code.ToString()))
            {
                length = data[iter + 1];
                iter += length + 2;
            }
            return iter;
        }

        /**
         * Get the next index after a code. 
         * (To search for the next code in the Data Array).
         */
        private int getNextIndex(int index)
        {
            // Requires index + 1 < size. The result may land past the end, which ends the callers'
            // loops.
            return index + data[index + 1] + 2;
        }

        /**
         * Check if a code exists in the Data Array.
         */
        private bool existsCode(int code)
        {
            // This is the same walk as getIndex, so every getter scans the records twice.
            bool found = false;
            int iter = start_index;
            while (iter < size - 1 && !found)
            {
                if (data[iter].ToString().Equals(code.ToString()))
                {
                    found = true;
                }
                else
                {
                    iter = getNextIndex(iter);
                }

            }
            return found;
        }

        /**
         * Extract the values of a code.
         */
        private byte[] getData(int index)
        {
            // A length running past the copied bytes is cut to what remains. With size 20, index
            // 16 and length 10, 28 > 20, so only 2 bytes are returned; Math.Max keeps the length
            // from going negative.
            int length = int.Parse(data[index + 1].ToString());
            if (index + 2 + length > size)
            {
                length = Math.Max(0, size - index - 2);
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = data[index + 2 + i];
            }
            return result;
        }

        /// <summary>
        /// Each byte getter below follows this pattern with its own code, 1 here up to 26 and then
        /// 224 to 231, returning a fresh empty array when the code is absent.
        /// </summary>
        public byte[] getMacB()
        {
            byte[] mac = new byte[0];
            if (existsCode(1))
            {
                mac = getData(getIndex(1));
            }
            return mac;
        }

        public string getMac()
        {
            return Util.macFormat(getMacB());
        }

        public byte[] getIpAddrB()
        {
            byte[] ipaddrB = new byte[0];
            if (existsCode(2))
            {
                ipaddrB = getData(getIndex(2));
            }
            return ipaddrB;
        }
        public IPAddress getIpAddr()
        {
            string ipaddrS = Util.ipFormat(getIpAddrB());
            // IPAddress.Parse throws FormatException when the formatted string is not a valid
            // address, so callers must be ready for that on a malformed record.
            return IPAddress.Parse(ipaddrS);
        }


        public byte[] getSubMaskB()
        {
            byte[] subMask = new byte[0];
            if (existsCode(3))
            {
                subMask = getData(getIndex(3));
            }
            return subMask;
        }

        public IPAddress getSubMask()
        {
            string subMaskS = Util.ipFormat(getSubMaskB());
            return IPAddress.Parse(subMaskS);
        }

        public byte[] getNameB()
        {
            byte[] name = new byte[0];
            if (existsCode(4))
            {
                name = getData(getIndex(4));
            }
            return name;
        }

        public string getName()
        {
            return Encoding.ASCII.GetString(getNameB());
        }

        public byte[] getDomain()
        {
            byte[] domain = new byte[0];
            if (existsCode(5))
            {
                domain = getData(getIndex(5));
            }
            return domain;
        }

        public byte[] getHwType()
        {
            byte[] hwType = new byte[0];
            if (existsCode(6))
            {
                hwType = getData(getIndex(6));
            }
            return hwType;
        }

        public byte[] getHwRev()
        {
            byte[] hwRev = new byte[0];
            if (existsCode(7))
            {
                hwRev = getData(getIndex(7));
            }
            return hwRev;
        }

        public byte[] getFepRevB()
        {
            byte[] fepRev = new byte[0];
            if (existsCode(8))
            {
                fepRev = getData(getIndex(8));
            }
            return fepRev;
        }

        public string getFepRev()
        {
            return Encoding.ASCII.GetString(getFepRevB());
        }

        /**
         * Get Message.
         */
        public byte[] getMsgB()
        {
            byte[] msg = new byte[0];
            if (existsCode(9))
            {
                msg = getData(getIndex(9));
            }
            return msg;
        }
        public string getMsg()
        {
            return Encoding.ASCII.GetString(getMsgB());
        }

        /**
         * Get Result code.
         */
        public byte[] getResult()
        {
            byte[] result = new byte[0];
            if (existsCode(10))
            {
                result = getData(getIndex(10));
            }
            return result;
        }

        public byte[] getGatewayB()
        {
            byte[] gateway = new byte[0];
            if (existsCode(11))
            {
                gateway = getData(getIndex(11));
            }
            return gateway;
        }

        public IPAddress getGateway()
        {
            string gatewayS = Util.ipFormat(getGatewayB());
            return IPAddress.Parse(gatewayS);
        }

        public byte[] getAdvisory()
        {
            byte[] advisory = new byte[0];
            if (existsCode(12))
            {
                advisory = getData(getIndex(12));
            }
            return advisory;
        }

        public byte[] getHwNameB()
        {
            // Unlike most getters, this defaults to one zero byte, so getHwName returns a
            // one-character string holding NUL instead of an empty string.
            byte[] hwName = new byte[1];
            if (existsCode(13))
            {
                hwName = getData(getIndex(13));
            }
            return hwName;
        }

        public string getHwName()
        {
            return Encoding.ASCII.GetString(getHwNameB());
        }

        public byte[] getRealport()
        {
            byte[] realPort = new byte[0];
            if (existsCode(14))
            {
                realPort = getData(getIndex(14));
            }
            return realPort;
        }

        public byte[][] getDns()
        {
            // Collects up to four code-15 records, starting at the first one and continuing only
            // while the following records are also code 15. For example, records 15, 15, 2 fill
            // slots 0 and 1 and leave slots 2 and 3 null.
            byte[][] dnss = new byte[4][];
            if (existsCode(15))
            {
                int iter = getIndex(15);
                int j = 0;
                // The size - 1 bound guards both the code read and getData's length read; j caps
                // the copies at the array length.
                while (iter < size - 1 && data[iter] == 15 && j < dnss.Length)
                {
                    dnss[j] = getData(iter);
                    j++;
                    iter = getNextIndex(iter);
                }
            }
            return dnss;
        }

        public byte[] getDhcpB()
        {
            byte[] dhcp= new byte[0];
            if (existsCode(16))
            {
                dhcp = getData(getIndex(16));
            }
            return dhcp;
        }

        public string getDhcp()
        {
            // A first value byte of 0 gives "Static" and 1 gives "DHCP"; any other value, or an
            // absent or empty record, gives an empty string. getDhcpB is called up to three times,
            // and each call rescans the records.
            string dhcp_label = "";
            if (getDhcpB().Length > 0)
            {
                if (getDhcpB()[0].ToString().Equals("0"))
                {
                    dhcp_label = "Static";
                }
                else if (getDhcpB()[0].ToString().Equals("1"))
                {
                    dhcp_label = "DHCP";
                }
            }
            return dhcp_label;
        }

        public byte[] getErrcode()
        {
            byte[] error = new byte[0];
            if (existsCode(17))
            {
                error = getData(getIndex(17));
            }
            return error;
        }

        public byte[] getPortCntB()
        {
            // The one-zero-byte default makes getPortCnt return 0 when code 18 is absent.
            byte[] portCnt = new byte[1];
            if (existsCode(18))
            {
                portCnt = getData(getIndex(18));
            }
            return portCnt;
        }

        public int getPortCnt()
        {
            // Only the first value byte is read, so the count is limited to 0-255.
            return getPortCntB()[0];
        }

        public byte[] getSecureRealport()
        {
            byte[] secure = new byte[0];
            if (existsCode(19))
            {
                secure = getData(getIndex(19));
            }
            return secure;
        }

        public byte[] getVersion()
        {
            // This also defaults to a single zero byte when code 20 is absent.
            byte[] version = new byte[1];
            if (existsCode(20))
            {
                version = getData(getIndex(20));
            }
            return version;
        }

        public byte[] getVendorGuid()
        {
            byte[] vendorGuid = new byte[0];
            if (existsCode(21))
            {
                vendorGuid = getData(getIndex(21));
            }
            return vendorGuid;
        }

        public byte[] getIfType()
        {
            byte[] ifType = new byte[0];
            if (existsCode(22))
            {
                ifType = getData(getIndex(22));
            }
            return ifType;
        }

        public byte[] getChallenge()
        {
            byte[] challenge = new byte[0];
            if (existsCode(23))
            {
                challenge = getData(getIndex(23));
            }
            return challenge;
        }

        public byte[] getVendorData()
        {
            byte[] vendorData = new byte[0];
            if (existsCode(24))
            {
                vendorData = getData(getIndex(24));
            }
            return vendorData;
        }

        public byte[] getAuthRealport()
        {
            byte[] authRealport = new byte[0];
            if (existsCode(25))
            {
                authRealport = getData(getIndex(25));
            }
            return authRealport;
        }

        public byte[] getEdpDevidB()
        {
            byte[] edpDevid = new byte[0];
            if (existsCode(26))
            {
                edpDevid = getData(getIndex(26));
            }
            return edpDevid;
        }

        public string getEdpDevid()
        {
            string edpDevid = "";
            // Util.idFormat is called only when the code-26 record has bytes; otherwise the result
            // stays empty.
            if (getEdpDevidB().Length > 0)
            {
                edpDevid = Util.idFormat(getEdpDevidB());
            }
            return edpDevid;
        }

        public byte[] getWlSsid()
        {
            byte[] wlSsid = new byte[0];
            // Codes above 127 still match because the comparison uses the unsigned byte value.
            if (existsCode(224))
            {
                wlSsid = getData(getIndex(224));
            }
            return wlSsid;
        }

        public byte[] getWlAutoSsid()
        {
            byte[] wlAutoSsid = new byte[0];
            if (existsCode(225))
            {
                wlAutoSsid = getData(getIndex(225));
            }
            return wlAutoSsid;
        }

        public byte[] getWlTxEnhPowr()
        {
            byte[] wlTxEnhPowr = new byte[0];
            if (existsCode(226))
            {
                wlTxEnhPowr = getData(getIndex(226));
            }
            return wlTxEnhPowr;
        }

        public byte[] getWlAuthMode()
        {
            byte[] wlAuthMode = new byte[0];
            if (existsCode(227))
            {
                wlAuthMode = getData(getIndex(227));
            }
            return wlAuthMode;
        }

        public byte[] getWlEncMode()
        {
            byte[] wlEncMode = new byte[0];
            if (existsCode(228))
            {
                wlEncMode = getData(getIndex(228));
            }
            return wlEncMode;
        }

        public byte[] getWlEncKey()
        {
            byte[] wlEncKey = new byte[0];
            if (existsCode(229))
            {
                wlEncKey = getData(getIndex(229));
            }
            return wlEncKey;
        }

        public byte[] getWlCurCountry()
        {
            byte[] wlCurCountry = new byte[0];
            if (existsCode(230))
            {
                wlCurCountry = getData(getIndex(230));
            }
            return wlCurCountry;
        }

        public byte[] getWlCountryList()
        {
            byte[] wlCountryList = new byte[0];
            if (existsCode(231))
            {
                wlCountryList = getData(getIndex(231));
            }
            return wlCountryList;
        }

    }
}

/*
 * Helpers for the serial frames: listing port names, turning space-separated hex text into bytes,
 * and computing the two CRC bytes that SerialPortTallyLight appends.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace NortaRix
{
    public static class TallyLightUtils
    {
        public static string[] GetComPortNames()
        {

            // Substitutes an empty array, so callers can iterate without a null check.
            return SerialPort.GetPortNames()??new string[0];
        }

        public static byte[] hexToBytes(string hex)
        {

            // Tokens must be separated by exactly one space; a doubled or trailing space yields an
            // empty token, and byte.Parse throws FormatException.
            string[] blocks = hex.Split(' ');
            byte[] buffer = new byte[blocks.Length];
            {
                int i = 0;
                foreach (var item in blocks)
                {
                    buffer[i] = byte.Parse(item, System.Globalization.NumberStyles.HexNumber);
                    i++;
                }
            }
            return buffer;
        }

        //返回hex的两个字符串 分别是 低字节 + 高字节
        public static string[] CRCCalc(string data)
        {
            //将两个16进制字符转换为byte
            string[] blocks = data.Split(' ');
            List<byte> res = new List<byte>();
            foreach (string b in blocks)
            {
                res.Add(byte.Parse(b, System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            byte[] buffer = res.ToArray();
            //创建16位的reg
            int reg = 0xFFFF;
            foreach (byte b in buffer)
            {
                //reg与字节异或后，重新存入reg
                reg ^= b;
                byte i = 0;
                while (i < 8)
                {
                    //判断最低位是否是1,取余2,与1等同
                    int flag = reg % 2;
                    //reg向右偏移一位
                    reg >>= 1;
                    //reg最高位数据无效，强制改为0
                    reg &= 0x7FFF;
                    //判断移位前最低位是否为1
                    if (flag == 1)
                    {
                        //reg与0xA001异或后存入reg
                        reg ^= 0xA001;
                    }
                    //reg只保留16位
                    reg &= 0xFFFF;
                    i++;
                }
            }
            string[] res2 = new string[2];
            //取低字节
            res2[0] = Convert.ToString((byte)(reg & 0xFF), 16);
            res2[1] = Convert.ToString((byte)((reg >> 8) & 0xFF), 16);

            return res2;
        }


    }
}

/*
 * Builds raw command bytes for a label printer and joins them into one buffer. PrintLabel calls
 * the builders in a fixed order: reset, beep, page begin, the drawing commands, page end and
 * print, and then concatenates their results. Drawing commands sit between page begin and page
 * end. Every multi-byte number is written low byte first. Every text argument is encoded as GB2312
 * and ends with a zero byte. The receipt-string builder and the byte-array comparison share no
 * state with the label code.
 */
using System;
using System.Collections.Generic;

namespace DORVOLIO.Extensions
{
    // make a 标签纸
    class printerlibs
    {
        /// <summary>
        /// The label is 384 by 240 dots. With price "15.00", the last line reads "PVP：15.00 Euros".
        /// The style 2 &lt;&lt; 12 equals 8192, which is sent as the bytes 0x00, 0x20.
        /// </summary>
        public byte[] PrintLabel(string title = "印尼千层糕(Indonesia Layer Cake)", string barcode = "6953318500264", string price = "15.00")
        {
            string io = "";
            return Uint8ArraysToUint8Array(new List<byte[]>{
                POS_Reset(io),
                POS_Beep(io, 1, 3),
                LABEL_PageBegin(io, 0, 0, 384, 240, 0),//384 = 40mm *8dot  240=30mm*8dot
                LABEL_DrawPlainText(io, 0, 20, 24, 0, title),
                LABEL_DrawBarcode(io, 0, 60, 8, 70, 2, 0, barcode),
                LABEL_DrawPlainText(io, 0, 170, 24, 2 << 12, "PVP：" + price + " Euros"),
                LABEL_PageEnd(io),
                LABEL_PagePrint(io, 1)
            });
        }

        /// <summary>
        /// Returns a string, not bytes, so the Chinese text is not encoded here; the encoding the
        /// caller chooses decides what the printer receives.
        /// </summary>
        public string print()
        {
            string ESC = "\x1B"; string LF = "\n";

            // Each heading starts with ESC '!' plus a mode character, and ESC '!' with character 0
            // follows before the next lines; the date is fixed text.
            string output = ESC + '@' + ESC + '!' + (char)56
                + "BEST DEAL STORES"
                + (LF + LF) + ESC + '!' + (char)0 + (LF + LF)
                + ESC + '!' + (char)24
                + "# ITEMS SOLD 2 打印测试"
                + ESC + '!' + (char)0 + (LF + LF)
                + ("11/03/13  19:53:17") + (LF + LF)
                + (LF + LF);

            return output;
        }
        /// <summary>
        /// Returns at the first differing byte. Null on either side gives false, different lengths
        /// give false, and two empty arrays give true.
        /// </summary>
        public bool PasswordEquals(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null)
            {
                return false;
            }
            if (b1.Length != b2.Length)
            {
                return false;
            }

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }
        byte[] POS_Reset(string io)
        {
            byte[] buf = new byte[] { 0x1b, 0x40 };
            return buf;
        }

        //打印自检页
        byte[] POS_PrintSelfTestPage(string io)
        {
            byte[] buf = new byte[] { 0x12, 0x54 };
            return buf;
        }

        //蜂鸣控制
        //nBeepCount：	指定响铃的次数(取值1~9)
        //nBeepMillis：	指定蜂鸣时间(取值1~9)
        byte[] POS_Beep(string io, int nBeepCount, int nBeepMillis)
        {
            // Each count is cast to a byte, so only the low 8 bits are sent; the documented values
            // 1 to 9 pass unchanged.
            byte[] buf = new byte[] { 0x1b, 0x42, (byte)(nBeepCount), (byte)(nBeepMillis) };
            return buf;
        }

        //标签纸控制
        //startx：	    起始x坐标
        //starty：	    起始y坐标
        //width：	    标签宽度(单位为点，8点=1MM，下同)
        //height：	    标签高度
        //rotate：      标签纸旋转角度(取值0~3)
        //               0：不旋转
        //               1：顺时针旋转90度
        //               2：顺时针旋转180度
        //               3：顺时针旋转270度
        byte[] LABEL_PageBegin(string io, int startx, int starty, int width, int height, int rotate)
        {
            // Each 16-bit value goes low byte first. For example, width 384 (0x180) becomes 0x80,
            // 0x01, and height 240 becomes 0xF0, 0x00. Only the low byte of rotate is sent.
            byte[] buf = new byte[] {
                0x1a, 0x5b, 0x01,
                (byte)((startx        ) & 0xff), (byte)((startx >> 8) & 0xff),
                (byte)((starty        ) & 0xff), (byte)((starty >> 8) & 0xff),
                (byte)((width         ) & 0xff), (byte)((width  >> 8) & 0xff),
                (byte)((height        ) & 0xff), (byte)((height >> 8) & 0xff),
                (byte)((rotate        ) & 0xff)
            };

            return buf;
        }

        byte[] LABEL_PageEnd(string io)
        {
            byte[] buf = new byte[] { 0x1a, 0x5d, 0x00 };
            return buf;
        }

        byte[] LABEL_PagePrint(string io, int num)
        {
            // num is cast to a byte, so counts above 255 wrap; PrintLabel passes 1.
            byte[] buf = new byte[] { 0x1a, 0x4f, 0x01, (byte)(num) };
            return buf;
        }


        byte[] LABEL_PageFeed(string io)
        {
            byte[] buf = new byte[] { 0x1a, 0x0c, 0x00 };
            return buf;
        }


        //打印标签文字
        //startx：	    起始x坐标
        //starty：	    起始y坐标
        //font：	    字体
        //style：	    风格
        //               Bit4-5：字体粗体
        //                       00表示正常
        //                       01表示加粗一倍
        //                       10表示加粗两倍
        //                       11表示加粗三倍
        //               Bit10-11：字体旋转
        //                         00表示不旋转
        //                         01表示旋转90度
        //                         10表示旋转180度
        //                         11表示旋转270度
        //str：	        文本内容(只允许中英文、数字和一些英文符号)
        byte[] LABEL_DrawPlainText(string io, int startx, int starty, int font, int style, string str)
        {
            // The header is three fixed bytes followed by x, y, font and style as low-first pairs,
            // eleven bytes in all.
            byte[] buf = new byte[] {
    0x1a, 0x54, 0x01,
    (byte)((startx        ) & 0xff), (byte)((startx >> 8) & 0xff),
    (byte)((starty        ) & 0xff), (byte)((starty >> 8) & 0xff),
    (byte)((font          ) & 0xff), (byte)((font   >> 8) & 0xff),
    (byte)((style         ) & 0xff), (byte)((style  >> 8) & 0xff)
            };
            byte[] b2 = GetBytes(str);

            // The zero byte marks the end of the text, so the text itself cannot contain a
            // character that encodes to zero.
            byte[] b3 = new byte[] { 0x00 };

            return Uint8ArraysToUint8Array(new List<byte[]> { buf, b2, b3 });
        }



        static byte[] GetBytes(string str)
        {
            return System.Text.Encoding.GetEncoding("GB2312").GetBytes(str);
        }

        /// <summary>
        /// Appends each array in list order, so the result length is the sum of the input lengths;
        /// an empty list yields an empty array.
        /// </summary>
        static byte[] Uint8ArraysToUint8Array(List<byte[]> collection)
        {
            List<byte> result = new List<byte>();
            foreach (byte[] item in collection)
            {
                result.AddRange(item);
            }
            return result.ToArray();
        }
        static byte[] Uint8ArraysToUint8ArraySlow(List<byte[]> collection)
        {

            // Sums the lengths first so the result is allocated once, then copies each array at a
            // running offset. For example, arrays of 2 and 4 bytes land at offsets 0 and 2.
            int len = 0;
            foreach (var item in collection)
            {
                len += item.Length;
            }

            var result = new byte[len];
            int offset = 0;
            foreach (var item in collection)
            {
                //将一个数组从头开始拷贝到目标数组中
                item.CopyTo(result, offset);
                offset += item.Length;
            }


            return result;

        }




        byte[] LABEL_DrawBarcode(string io, int startx, int starty, int type, int height, int unitwidth, int rotate, string str)
        {
            // Here type, height, unit width and rotate take one byte each, and only x and y take
            // two, so the header is eleven bytes.
            byte[] buf = new byte[] {
    0x1a, 0x30, 0x00,
    (byte)((startx        ) & 0xff), (byte)((startx >> 8) & 0xff),
    (byte)((starty        ) & 0xff), (byte)((starty >> 8) & 0xff),
    (byte)((type          ) & 0xff),
    (byte)((height        ) & 0xff),
    (byte)((unitwidth     ) & 0xff),
    (byte)((rotate        ) & 0xff)
            };
            byte[] b2 = GetBytes(str);

            byte[] b3 = new byte[] { 0x00 };

            return Uint8ArraysToUint8Array(new List<byte[]> { buf, b2, b3 });
        }

        byte[] LABEL_DrawQRCode(string io, int startx, int starty, int version, int ecc, int unitwidth, int rotate, string str)
        {
            // Version and error-correction level come before the coordinates, the reverse of the
            // barcode layout, so the fields must stay in this order.
            byte[] buf = new byte[] {
    0x1a, 0x31, 0x00,
    (byte)((version       ) & 0xff),
    (byte)((ecc           ) & 0xff),
    (byte)((startx        ) & 0xff), (byte)((startx >> 8) & 0xff),
    (byte)((starty        ) & 0xff), (byte)((starty >> 8) & 0xff),
    (byte)((unitwidth     ) & 0xff),
    (byte)((rotate        ) & 0xff)
            };
            byte[] b2 = GetBytes(str);

            byte[] b3 = new byte[] { 0x00 };

            return Uint8ArraysToUint8Array(new List<byte[]> { buf, b2, b3 });
        }
    }
}

/*
 * Finds the dominant colours in part of a bitmap. The region is given as fractions of the image
 * size and locked as 24-bit pixels. Each channel is rounded to a multiple of Delta so that near
 * colours merge, and every rounded colour is counted in a 2^24-slot table. The distinct colours
 * are then sorted by count in descending order, and the first PCAAmount are returned, minus any
 * that IsTooLight rejects. MajorColor pairs a packed colour with its count and turns it into a
 * brush.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Views.Theme
{
    internal static class Statistics
    {
        /// <summary>
        /// 主色调分析(获取图片中面积最大的颜色)
        /// </summary>
        /// <param name="Bmp">需要分析的图片</param>
        /// <param name="PCAAmount">计算多少种主色调</param>
        /// <param name="rect"></param>
        /// <param name="Delta">可接受的容差 0~255</param>
        /// <returns></returns>
        public static unsafe List<MajorColor> PrincipalColorAnalysis(Bitmap Bmp, int PCAAmount, Rect rect, int Delta = 24)
        {
            List<MajorColor> ColorList = new List<MajorColor>();
            int x, y, H, W, stride, tmp32;
            int kind = 0;
            int ck;
            byte* pColor;
            BitmapData srcData;
            // rect is in fractions: for example, Left 0.5 on a 400-pixel-wide image starts the
            // region at x = 200.
            Rectangle rectangle = new Rectangle((int)(rect.Left * Bmp.Width), (int)(rect.Top * Bmp.Height), (int)(rect.Width * Bmp.Width), (int)(rect.Height * Bmp.Height));
            //锁定图片的指定区域为读写
            srcData = Bmp.LockBits(rectangle, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            H = Bmp.Height;
            W = Bmp.Width;
            stride = srcData.Stride;
            pColor = (byte*)srcData.Scan0;
            //不同颜色的计数器, 原图  
            int[] pCount = new int[16777216];
            int[] ptr = new int[W * H];

            //原图转化
            int[] tmp = new int[256];

            int halfDelta;
            if (Delta > 2)
            {
                // For example, Delta 24 gives halfDelta 11, so 12 maps to 0, 13 maps to 24, and
                // 255 maps to 264, which is capped at 255. With Delta at most 2, values are
                // floored instead. Delta must be positive because it is used as a divisor.
                halfDelta = Delta / 2 - 1;
            }
            else
            {
                halfDelta = 0;
            }
            for (ck = 0; ck < 256; ck++)
            {
                tmp[ck] = (ck + halfDelta) / Delta * Delta;
                if (tmp[ck] > 255)
                {
                    tmp[ck] = 255;
                }
            }

            for (y = 0; y < (int)(rect.Height * Bmp.Height) && y < H; y++)
            {
                // Scan0 is the region's top-left corner, so y and x count from the region; each
                // row starts at its own stride offset because rows can be padded.
                pColor = (byte*)srcData.Scan0 + stride * (y);
                for (x = 0; x < (int)(rect.Width * Bmp.Width) && x < W; x++)
                {
                    // 24bpp memory order is blue, green, red, so red lands in the low byte, which
                    // ToColorBrush and IsTooLight read as R.
                    tmp32 = (tmp[pColor[0]] << 16) + (tmp[pColor[1]] << 8) + (tmp[pColor[2]]);

                    //统计原图颜色
                    if (pCount[tmp32] == 0)
                    {
                        // ptr keeps each distinct colour once, in first-seen order; W * H bounds
                        // how many distinct colours there can be.
                        ptr[kind] = tmp32;
                        kind++;
                    }
                    pCount[tmp32]++;

                    pColor += 3;
                }
            }

            //将原始图的颜色从统计结构拷贝到主色调分析数组
            MajorColor[] PCA = new MajorColor[kind];
            for (ck = 0; ck < kind; ck++)
            {
                PCA[ck].Amount = pCount[ptr[ck]];
                PCA[ck].Color = ptr[ck];
            }

            //区域大小排序
            Array.Sort(PCA);            //从小到大进行排序
            Array.Reverse(PCA);         //反转数组

            //将前面n个颜色取出
            for (ck = 0; ck < PCA.Length && ck < PCAAmount; ck++)
            {
                // Light colours are skipped but still use up a slot, so fewer than PCAAmount
                // colours may come back.
                if (!PCA[ck].IsTooLight())
                {
                    ColorList.Add(new MajorColor(PCA[ck].Color, PCA[ck].Amount));
                }
            }
            Bmp.UnlockBits(srcData);          //解锁   
            GC.Collect();
            return ColorList;
        }

        /// <summary>
        /// 主要颜色结构定义
        /// </summary>
        public struct MajorColor : IComparable<MajorColor>
        {
            internal int Color;                 //颜色
            internal int Amount;                //统计的数量

            public MajorColor(int Color, int Amount)
            {
                this.Color = Color;
                this.Amount = Amount;
            }

            public int CompareTo(MajorColor obj)
            {
                // Orders by count only, so colours with equal counts have no fixed order after
                // sorting.
                return Amount.CompareTo(obj.Amount);
            }

            public SolidColorBrush ToColorBrush()
            {
                // For example, Color 0x3080F0 gives R F0, G 80 and B 30, which produces the string
                // #F08030.
                int codeR = Color & 0xff;
                int codeG = (Color & 0xff00) / 0x100;
                int codeB = (Color & 0xff0000) / 0x10000;
                string strR = Convert.ToString(codeR, 16).ToUpper();
                if (strR.Length == 1)
                {
                    strR = "0" + strR;
                }
                string strG = Convert.ToString(codeG, 16).ToUpper();
                if (strG.Length == 1)
                {
                    strG = "0" + strG;
                }
                string strB = Convert.ToString(codeB, 16).ToUpper();
                if (strB.Length == 1)
                {
                    strB = "0" + strB;
                }

                return ThemeUtil.GetColorInString("#" + strR + strG + strB);
            }

            public bool IsTooLight()
            {
                int codeR = Color & 0xff;
                int codeG = (Color & 0xff00) / 0x100;
                int codeB = (Color & 0xff0000) / 0x10000;
                var list = new List<int> { codeR, codeG, codeB };
                // A colour counts as too light when all three channels are above 180 and at least
                // two are above 200: (190, 210, 220) is too light, but (190, 195, 210) is not.
                var count = list.Count(c => c > 180);
                if (count == 3)
                {
                    var anotherCount = list.Count(c => c > 200);
                    return anotherCount >= 2;
                }

                return false;
            }
        }
    }
}

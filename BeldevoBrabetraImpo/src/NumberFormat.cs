/*
 * Writes a small unsigned number as Chinese numeral characters into a caller-supplied char array
 * and ends it with a '\0' terminator. Values up to 10 take one character. Larger values keep only
 * their last three digits. These are spelled digit by digit when a hundreds digit exists, and
 * otherwise with the 十 character for the tens.
 */
namespace Beldevo.Brabetra.Impo
{
    public static class NumberFormat
    {
        /*******************************************************************
        * Function Name:NumberToChinese
        * Description:将阿拉伯数据转换成中文
        *******************************************************************/
        public static void NumberToChinese(uint num, char[] lpszChinese)
        {
            // Each index equals its digit value, so only an input of exactly 10 reaches the last
            // entry.
            char[] szChinese = { '零', '一', '二', '三', '四', '五', '六', '七', '八', '九', '十' };

            // On this single-character path, 0 gives 零 and 10 gives 十. No path writes more than
            // three characters plus the terminator, so lpszChinese needs at least four slots.
            if (num <= 10)
            {
                lpszChinese[0] = szChinese[num];
                lpszChinese[1] = '\0';
            }
            else
            {
                // This runs only when num is above 10, so thousands and above are dropped: 2008 is
                // handled as 8, and 1000 as 0.
                num = num % 1000;//除去千位以上的数字，只取百位和十位数字
                int bai, shi, ge;

                int i = 0;
                bai = (int)num / 100;  //取百位数字
                num = num % 100;
                shi = (int)num / 10;      //取十位数字
                ge = (int)num % 10;

                // With a hundreds digit, no unit characters are written. Each place becomes its
                // digit and a zero place becomes the full-width '０', so 501 gives 五０一 and 500
                // gives 五００.
                if (bai != 0)
                {
                    lpszChinese[i] = szChinese[bai];
                    i = i + 1;

                    //判断十位数，为了使出现如501的转换结果为“五百０一”而不是”五百零一“应进行额外判定
                    if (shi == 0)
                    {
                        lpszChinese[i] = '０';
                        i = i + 1;
                    }
                    else
                    {
                        lpszChinese[i] = szChinese[shi];
                        i = i + 1;
                    }

                    if (ge == 0)
                    {
                        lpszChinese[i] = '０';
                        i = i + 1;
                    }
                    else
                    {
                        lpszChinese[i] = szChinese[ge];
                        i = i + 1;
                    }
                    lpszChinese[i] = '\0';//末尾添加字符串结束符
                }
                else
                {
                    //判断十位数，考虑11-19的情况，此函数输入参数未必一定是1000以下数据，有时调用本函数输入参数已经预先除去千位以上的数值
                    if (shi == 0)
                    {
                        if (bai != 0 && ge != 0)//如果本身输入百位数不为0且个位数不为0，则添加一个‘零’
                        {
                            lpszChinese[i] = '零';
                            i = i + 1;
                        }
                    }
                    else if (shi == 1 && bai == 0) //处理如10-19的重叠转换，不完全相同的转换中，2008转换为二千０八，而不会额外出现一个“一十“
                    {
                        // A tens digit of 1 is written as 十 alone, so 15 gives 十五. Other tens
                        // digits take the digit plus 十, so 42 gives 四十二 and 20 gives 二十.
                        lpszChinese[i] = '十';
                        i = i + 1;
                    }
                    else
                    {
                        lpszChinese[i] = szChinese[shi];
                        i = i + 1;
                        lpszChinese[i] = '十';
                        i = i + 1;
                    }

                    if (ge != 0)
                    {
                        lpszChinese[i] = szChinese[ge];
                        i = i + 1;
                    }
                    else
                    {
                        // Reached only when the last three digits are all zero, as for 1000 or
                        // 2000, which give a single 零.
                        if (bai == 0 && shi == 0)
                        {
                            lpszChinese[i] = '零';
                            i = i + 1;
                        }
                    }
                    lpszChinese[i] = '\0'; //添加字符串结束符'\0'
                }
            }
        }
    }
}

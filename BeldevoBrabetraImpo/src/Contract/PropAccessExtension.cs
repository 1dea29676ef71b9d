/*
 * Extension methods that store typed values in an IPropBag as strings under a PropName key and
 * read them back. Setters turn enums into their member names, numbers into text and colour arrays
 * into space-separated numbers. Getters reverse this with Enum.Parse, bool, int and long Parse, or
 * float.TryParse in the invariant culture. A value written by a setter is meant to be read by the
 * getter of the same pair, so both sides of a pair must keep the same text format.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Beldevo.Brabetra.Impo.Contract
{
    public static class PropAccessExtension
    {
        /// <summary>
        /// 读出排版方式
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static WorkStyle GetWorkStyle(this IPropBag obj, PropName name)
        {
            // Enum.Parse here is case-sensitive. It throws on null, empty or unknown names, and it
            // also accepts a numeric string or a comma-separated list of names. The same holds for
            // every enum getter below.
            return (WorkStyle)(Enum.Parse(typeof(WorkStyle), obj[name]));
        }
        /// <summary>
        /// 写入排版方式
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetWorkStyle(this IPropBag obj, PropName name, WorkStyle data)
        {
            obj[name] = data.ToString();
        }

        /// <summary>
        /// 读出文字位置排版方式 裁切线切线
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ShowTextPosition GetShowTextPosition(this IPropBag obj, PropName name)
        {
            return (ShowTextPosition)(Enum.Parse(typeof(ShowTextPosition), obj[name]));
        }
        /// <summary>
        /// 写入文字位置排版方式 裁切线切线
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetShowTextPosition(this IPropBag obj, PropName name, ShowTextPosition data)
        {
            obj[name] = data.ToString();
        }

        /// <summary>
        /// 读出旋转方式
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static float GetRotation(this IPropBag obj, PropName name)
        {
            // Parses the stored Rotation name, takes the member's numeric value as int and widens
            // it to float. The caller gets a number, not the enum.
            return (int)(Enum.Parse(typeof(Rotation), obj[name]));
        }
        /// <summary>
        /// 写入旋转方式
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetRotation(this IPropBag obj, PropName name, Rotation data)
        {
            obj[name] = data.ToString();
        }

        /// <summary>
        /// 读出可转性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static float GetVisableSide(this IPropBag obj, PropName name)
        {
            // Like GetRotation: the VisableSide member's numeric value is returned as a float.
            return (int)(Enum.Parse(typeof(VisableSide), obj[name]));
        }
        /// <summary>
        /// 写入可转性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetVisableSide(this IPropBag obj, PropName name, VisableSide data)
        {
            obj[name] = data.ToString();
        }

        /// <summary>
        /// 读出拉伸放置点
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ReferencePoint GetAnchorPoint(this IPropBag obj, PropName name)
        {
            return (ReferencePoint)(Enum.Parse(typeof(ReferencePoint), obj[name]));
        }
        /// <summary>
        /// 写入拉伸放置点
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetAnchorPoint(this IPropBag obj, PropName name, ReferencePoint data)
        {
            obj[name] = data.ToString();
        }

        /// <summary>
        /// Fills the caller's colors array, which needs at least four slots, and returns 1 when the
        /// stored text has exactly four tokens, otherwise 0. For example, "0 0.5 1 0" gives {0,
        /// 0.5, 1, 0} and returns 1, while "0.3" gives {0.3, 0.3, 0.3, 0.3} and returns 0.
        /// </summary>
        public static int GetColor(this IPropBag obj, PropName name, float[] colors)
        {
            string color = obj[name];
            // The pattern is whitespace followed by a literal space, so "1   2" becomes "1 2". A
            // single leading or trailing space is kept, and the split below then yields an extra
            // empty token.
            color = Regex.Replace(color, @"\s+ ", " ");                                                 // 合并连续的空格
            // Splitting on a single space, so " 1 2 3 4" gives five tokens, with an empty first
            // one, and takes the grey branch.
            string[] items = Regex.Split(color, " ");    											   // 分割为空格
            if (items.Length == 4)                                                                // 如果是CMYK或者RGB则读出四个值
            {
                for (int i = 0; i < 4; i++)                                                 // 遍历解析每一个数据
                {
                    // A token that fails to parse leaves 0 in its slot and throws nothing. With
                    // NumberStyles.Any and the invariant culture, '.' is the decimal point and ','
                    // is read as a thousands separator, so "1,5" becomes 15.
                    float.TryParse(items[i], NumberStyles.Any, CultureInfo.InvariantCulture, out colors[i]);
                }
                return 1;
            }
            else                                                                                  // 如果是灰度则读出第一个值，并返回0。
            {
                for (int i = 0; i < 4; i++)                                                 // 遍历解析每一个数据
                {
                    // Every slot is parsed from the first token. Three tokens such as "1 2 3"
                    // therefore give {1, 1, 1, 1} and return 0.
                    float.TryParse(items[0], NumberStyles.Any, CultureInfo.InvariantCulture, out colors[i]);
                }
                return 0;
            }
        }
        /// <summary>
        /// 写入颜色值，输入应为4或1个数值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void SetColor(this IPropBag obj, PropName name, float[] data)
        {
            // Joins the values in invariant form with single spaces and trims the trailing space.
            // Four values read back through GetColor with result 1, one value with result 0. An
            // empty array stores "".
            string result = "";
            for (int i = 0; i < data.Length; i++)                                                 // 遍历解析每一个数据
            {
                result += data[i].ToString(CultureInfo.InvariantCulture) + " ";
            }
            result = result.Trim();
            obj[name] = result;
        }

        /// <summary>
        /// 读出锁定属性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool GetLockState(this IPropBag obj, PropName name)
        {
            // True when the parsed LockState member's numeric value is nonzero. The member with
            // value 0 gives false.
            return ((int)(LockState)(Enum.Parse(typeof(LockState), obj[name])) != 0) ? true : false;
        }

        /// <summary>
        /// 读出conner的朝向
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static GuidePunchSide GetSide(this IPropBag obj, PropName name)
        {
            // Reads a GuidePunchSide name. No matching setter exists in this class, so the string
            // must be written through the indexer or SetStr.
            return (GuidePunchSide)(Enum.Parse(typeof(GuidePunchSide), obj[name]));
        }
        /// <summary>
        /// 读出唛头的方向
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Shape GetShape(this IPropBag obj, PropName name)
        {
            return (Shape)(Enum.Parse(typeof(Shape), obj[name]));
        }
        /// <summary>
        /// 写入唛头的方向
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="shape"></param>
        public static void SetShape(this IPropBag obj, PropName name, Shape shape)
        {
            obj[name] = shape.ToString();
        }
        /// <summary>
        /// 读出唛头的风格
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Style GetStyle(this IPropBag obj, PropName name)
        {
            return (Style)(Enum.Parse(typeof(Style), obj[name]));
        }
        /// <summary>
        /// 写入唛头的风格
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="style"></param>
        public static void SetStyle(this IPropBag obj, PropName name, Style style)
        {
            obj[name] = style.ToString();
        }

        /// <summary>
        /// 读出方向属性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Direction GetDirection(this IPropBag obj, PropName name)
        {
            return (Direction)(Enum.Parse(typeof(Direction), obj[name]));
        }
        /// <summary>
        /// 写入方向属性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="direction"></param>
        public static void SetDirection(this IPropBag obj, PropName name, Direction direction)
        {
            // The format provider has no effect on enum formatting, so this stores the same member
            // name as the other enum setters.
            obj[name] = direction.ToString(CultureInfo.InvariantCulture);
        }

        public static bool GetBool(this IPropBag obj, PropName name)
        {
            // bool.Parse accepts "True" or "False" in any case, with surrounding whitespace. That
            // matches SetBool's output, and any other text throws.
            return bool.Parse(obj[name]);
        }
        public static int GetInt(this IPropBag obj, PropName name)
        {
            // int.Parse uses the current culture, as SetInt's ToString does. Null, non-numeric or
            // out-of-range text throws.
            return int.Parse(obj[name]);
        }
        public static long GetInt64(this IPropBag obj, PropName name)
        {
            // Same as GetInt for 64-bit values. Text that fits long but not int parses here.
            return long.Parse(obj[name]);
        }
        /// <summary>
        /// Unlike the other getters this never throws. A missing value gives 0, and so does
        /// unparseable text, because TryParse sets the result to 0 on failure.
        /// </summary>
        public static float GetFloat(this IPropBag obj, PropName name)
        {
            if (obj[name] != null)
            {
                float result;
                float.TryParse(obj[name], NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                return result;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the raw stored text, which may be null.
        /// </summary>
        public static string GetStr(this IPropBag obj, PropName name)
        {
            return obj[name];
        }

        public static void SetBool(this IPropBag obj, PropName name, bool data)
        {
            // Writes "True" or "False", which GetBool reads back.
            obj[name] = data.ToString();
        }
        public static void SetInt(this IPropBag obj, PropName name, int data)
        {
            obj[name] = data.ToString();
        }
        public static void SetInt64(this IPropBag obj, PropName name, long data)
        {
            obj[name] = data.ToString();
        }
        public static void SetFloat(this IPropBag obj, PropName name, float data)
        {
            // Invariant formatting keeps '.' as the decimal point, so GetFloat reads the value
            // back whatever the current culture is.
            obj[name] = data.ToString(CultureInfo.InvariantCulture);
        }
        public static void SetStr(this IPropBag obj, PropName name, string data)
        {
            // Stored unchanged, including null. A null stored here makes GetFloat return 0 and
            // makes the Parse-based getters throw.
            obj[name] = data;
        }
    }
}

/*
 * Turns internal English names of animations, objects, pages and events into Chinese display names
 * through a fixed lookup table. It also reads the Description attribute of enum values for
 * display. Both lookups fall back to the name itself when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace GraphicsEngine
{
    public static class DictNameAlias
    {
        /// <summary>
        /// Backing table, empty until the first read through dtEnglishChinese.
        /// </summary>
        private static Dictionary<string, string> _dtEnglishChinese = new Dictionary<string, string>();

        private static Dictionary<string, string> dtEnglishChinese
        {
            get 
            {
                // The table is filled on the first read that finds it empty; every key must be
                // distinct, since Add throws ArgumentException on a repeat.
                if (_dtEnglishChinese.Count == 0)
                {
                    _dtEnglishChinese.Add("None", "无");
                    _dtEnglishChinese.Add("Bounce", "弹跳");
                    _dtEnglishChinese.Add("ImageSequence", "图片序列");
                    _dtEnglishChinese.Add("Reveal", "展示");
                    _dtEnglishChinese.Add("ZoomFade", "放大淡入");
                    _dtEnglishChinese.Add("Expand", "展开");
                    _dtEnglishChinese.Add("Fade", "淡出");
                    _dtEnglishChinese.Add("Fly", "飞入");
                    _dtEnglishChinese.Add("Hidden", "隐藏");
                    _dtEnglishChinese.Add("Rotate", "旋转");
                    _dtEnglishChinese.Add("Scroll", "滚动");
                    _dtEnglishChinese.Add("Zoom", "放大");
                    _dtEnglishChinese.Add("Blink", "闪烁");
                    _dtEnglishChinese.Add("ImageSequenceLoop", "图片序列循环");
                    _dtEnglishChinese.Add("RotateContinuous", "旋转循环");
                    _dtEnglishChinese.Add("FillOffset", "填充偏移");
                    _dtEnglishChinese.Add("StrokeOffset", "边框偏移");
                    _dtEnglishChinese.Add("KeyFrame", "关键帧");
                    _dtEnglishChinese.Add("Layer", "图层");
                    _dtEnglishChinese.Add("TextBlock", "文本");
                    _dtEnglishChinese.Add("Image", "图片");
                    _dtEnglishChinese.Add("Rectangle", "矩形");
                    _dtEnglishChinese.Add("Ellipse", "椭圆");
                    _dtEnglishChinese.Add("Triangle", "任意三角形");
                    _dtEnglishChinese.Add("RightTriangle", "直角三角形");
                    _dtEnglishChinese.Add("Text3D", "3D文字");
                    _dtEnglishChinese.Add("Ticker", "滚动字幕");
                    _dtEnglishChinese.Add("QRCode", "二维码");
                    _dtEnglishChinese.Add("Video", "小视频");
                    _dtEnglishChinese.Add("Comment", "评论");
                    _dtEnglishChinese.Add("TransitionIn", "过渡动画(进)");
                    _dtEnglishChinese.Add("TransitionOut", "过渡动画(出)");
                    _dtEnglishChinese.Add("Page1", "自定义1");
                    _dtEnglishChinese.Add("Page2", "自定义2");
                    _dtEnglishChinese.Add("Page3", "自定义3");
                    _dtEnglishChinese.Add("Page4", "自定义4");
                    _dtEnglishChinese.Add("Page5", "自定义5");
                    _dtEnglishChinese.Add("Page6", "自定义6");
                    _dtEnglishChinese.Add("Page7", "自定义7");
                    _dtEnglishChinese.Add("Page8", "自定义8");
                    _dtEnglishChinese.Add("Page9", "自定义9");
                    _dtEnglishChinese.Add("Page10", "自定义10");
                    _dtEnglishChinese.Add("DataChangeIn", "数据变化(进)");
                    _dtEnglishChinese.Add("DataChangeOut", "数据变化(出)");
                    _dtEnglishChinese.Add("Continuous", "持续动画");
                    _dtEnglishChinese.Add("Blend", "融合");
                    _dtEnglishChinese.Add("Replace", "替换");
                    _dtEnglishChinese.Add("Additive", "叠加");
                }

                return _dtEnglishChinese; 
            }
        }

        /// <summary>
        /// Lookup is case-sensitive, so "Bounce" maps while "bounce" is returned as given; a null
        /// name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string EnglishToChinese(string strName)
        {
            if (dtEnglishChinese.ContainsKey(strName))
                return dtEnglishChinese[strName];
            return strName;
        }

        public static string GetEnumDes(Enum en)
        {
            Type type = en.GetType();//获取类型
            // A combined flags value such as "A, B", or an undefined number such as 42, names no
            // member, so the array is empty and the plain text is returned.
            MemberInfo[] memberInfos = type.GetMember(en.ToString());//获取成员
            if (memberInfos != null && memberInfos.Length > 0)
            {
                // The first DescriptionAttribute found supplies the text; a member without one
                // falls through to ToString.
                object[] attrs = memberInfos[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;//返回枚举值的描述
                }
            }
            return en.ToString();
        }
    }
}

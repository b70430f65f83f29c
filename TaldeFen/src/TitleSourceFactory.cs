/*
 * Chooses the ITitleSource for a title file in one of two ways. When a file is opened, the choice
 * comes from the type recorded in its header. When content is first set, it comes from the content
 * file's extension, and the header's type is updated to match.
 */
using System;
using System.IO;
using VZUtils;

namespace TaldeFen
{
    /// <summary>
    /// 字幕资源的工厂类
    /// </summary>
    internal static class TitleSourceFactory
    {
        public static ITitleSource CreateTitleSource(NortaRixTitleFile nortarixTitleFile)
        {
            ITitleSource titleSource = null;
            // Each comparison deserialises the header again, and a type that matches no branch
            // returns null.
            if (nortarixTitleFile.HeadInfo.titleType == TitleType.XAML)
            {
                titleSource = new XamlTitleSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.titleType == TitleType.GT)
            {
                titleSource = new GTTitleSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.titleType == TitleType.VirtualSet)
            {
                titleSource = new VirtualSetSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.titleType == TitleType.DLL)
            {
                titleSource = new DLLTitleSource(nortarixTitleFile);
            }
            return titleSource;
        }

        public static ITitleSource CreateTitleSource(NortaRixTitleFile nortarixTitleFile, string path)
        {
            // The extension match ignores case: "Intro.GTZIP" gives ".gtzip" and a GT source,
            // while any other extension, including none, throws.
            var extension = Path.GetExtension(path).ToLower();
            ITitleSource titleSource = null;
            if (extension == ".xaml")
            {
                titleSource = new XamlTitleSource(nortarixTitleFile);
                // HeadInfo returns a fresh copy, so the type is set on that copy and assigned
                // back, which also rewrites the cached header length.
                var head = nortarixTitleFile.HeadInfo;
                head.titleType = TitleType.XAML;
                nortarixTitleFile.HeadInfo = head;
            }
            else if (extension == ".gtzip")
            {
                titleSource = new GTTitleSource(nortarixTitleFile);
                var head = nortarixTitleFile.HeadInfo;
                head.titleType = TitleType.GT;
                nortarixTitleFile.HeadInfo = head;
            }
            else if (extension == ".xml")
            {
                // VirtualSet titles come from .xml files but are written to temp with a .config
                // extension by GetOriginTitleToTemp.
                titleSource = new VirtualSetSource(nortarixTitleFile);
                var head = nortarixTitleFile.HeadInfo;
                head.titleType = TitleType.VirtualSet;
                nortarixTitleFile.HeadInfo = head;
            }
            else if (extension == ".dll")
            {
                titleSource = new DLLTitleSource(nortarixTitleFile);
                var head = nortarixTitleFile.HeadInfo;
                head.titleType = TitleType.DLL;
                nortarixTitleFile.HeadInfo = head;
            }
            else
            {
                throw new Exception("不支持" + extension + "字幕文件");
            }
            return titleSource;
        }
    }
}

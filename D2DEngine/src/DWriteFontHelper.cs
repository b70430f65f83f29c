/*
 * Lists the installed system fonts through DirectWrite as GraphicsFont records, each holding a
 * family name, a face name, a weight and a style. The parameterless GetFonts first creates an
 * isolated factory. If that creation or the enumeration throws, it repeats the whole walk with a
 * shared factory. GetFonts(Factory) walks the system collection family by family and face by face,
 * and disposes each DirectWrite wrapper in its own finally block. GetNames drops null or empty
 * localized strings, and the first remaining name is the one used.
 */
using System;
using System.Collections.Generic;
using SharpDX.DirectWrite;
using GraphicsEngine;

namespace D2DEngine
{
    public class DWriteFontHelper
    {

        /// <summary>
        /// Keeps the collection's order and skips null or empty entries. The result is an empty
        /// array when there are no names or all of them are empty.
        /// </summary>
        public static String[] GetNames(LocalizedStrings names)
        {
            var ss = new List<String>();
            for (int i = 0; i < names.Count; i++)
            {
                var s = names.GetString(i);
                if (!String.IsNullOrEmpty(s))
                    ss.Add(s);
            }
            return ss.ToArray();
        }

        public static GraphicsFont[] GetFonts()
        {
            Factory? tmp = null;
            var iid = typeof(Factory).GUID;

            // If the isolated factory or anything in the enumeration throws, the catch block
            // starts over with a shared factory. The finally block disposes whichever factory tmp
            // refers to last.
            try
            {
                tmp = new Factory(FactoryType.Isolated);
                return GetFonts(tmp);
            }
            catch
            {
                tmp = new Factory(FactoryType.Shared);
                return GetFonts(tmp);
            }
            finally
            {
                if (tmp != null)
                    tmp.Dispose();
            }
        }

        public static GraphicsFont[] GetFonts(Factory? dw)
        {
            var fonts = new List<GraphicsFont>();
            FontCollection? col = null;
            col = dw.GetSystemFontCollection(true);
            try
            {
                for (int i = 0; i < col.FontFamilyCount; i++)
                {
                    FontFamily? family = null;
                    // A family that comes back null is skipped.
                    if ((family = col.GetFontFamily(i)) != null)
                    {
                        try
                        {
                            LocalizedStrings? names = null;
                            if ((names = family.FamilyNames) != null)
                            {
                                try
                                {
                                    var s = GetNames(names);
                                    // A family with no non-empty name adds no fonts.
                                    if (s.Length != 0)
                                    {
                                        for (int j = 0; j < family.FontCount; j++)
                                        {
                                            Font? face = null;
                                            if ((face = family.GetFont(j)) != null)
                                            {
                                                try
                                                {
                                                    LocalizedStrings? faceNames = null;
                                                    // A face without non-empty face names is skipped,
                                                    // and the loop moves on to the family's next face.
                                                    if ((faceNames = face.FaceNames) != null)
                                                    {
                                                        try
                                                        {
                                                            var ss = GetNames(faceNames);
                                                            if (ss.Length != 0)
                                                            {
                                                                // A font record pairs the first family name with the
                                                                // first face name. The weight and style casts assume
                                                                // the DirectWrite numeric values match the
                                                                // GraphicsEngine enums.
                                                                var f = new GraphicsFont(s[0], ss[0], (GraphicsFontWeight)face.Weight, (GraphicsFontStyle)face.Style);
                                                                fonts.Add(f);
                                                                // The continue moves to the next face only after the
                                                                // finally blocks below have disposed faceNames and
                                                                // face.
                                                                continue;
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            if (faceNames != null)
                                                                faceNames.Dispose();
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    if (face != null)
                                                        face.Dispose();
                                                }
                                            }
                                        }
                                    }
                                    // The continue moves to the next family, and the finally
                                    // blocks still dispose names and family.
                                    continue;
                                }
                                finally
                                {
                                    if (names != null)
                                        names.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            if (family != null)
                                family.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // The collection is disposed even when a family or face throws during the walk.
                if (col != null)
                    col.Dispose();
            }

            return fonts.ToArray();
        }
    }
}

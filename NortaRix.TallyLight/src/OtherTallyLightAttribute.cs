/*
 * An attribute that labels a tally-light class with a sort index, a display text, a name and the
 * type to create. Instances sort in ascending Index order through either CompareTo or Compare.
 */
using System;
using System.Collections.Generic;

namespace NortaRix
{
    public class OtherTallyLightAttribute: Attribute,IComparable<OtherTallyLightAttribute>, IComparer<OtherTallyLightAttribute>
    {
        public OtherTallyLightAttribute(int index,string text,string name,Type type)
        {
            Index = index;
            Text = text;
            Name = name;
            this.TargetType = type;
        }
        //用于排序
        public int Index { get; private set; }

        public string Text { get; private set; }


        public string Name { get; private set; }

        public Type TargetType { get; private set; }

        /// <summary>
        /// Both comparisons subtract the Index values, so a negative result means the first
        /// argument sorts first.
        /// </summary>
        public int Compare(OtherTallyLightAttribute x, OtherTallyLightAttribute y)
        {
            return x.Index - y.Index;
        }

        public int CompareTo(OtherTallyLightAttribute other)
        {
          return Index- other.Index;
        }
    }
}

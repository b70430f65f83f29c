/*
 * Identifies one rendered image by page index, optional sub-index and output format, for use as a
 * dictionary or cache key. Equality and hashing both come from the ToString text, so two keys
 * match when their runtime types are the same and their texts agree.
 */
using System;

namespace NortaRix.Office
{
    public class CacheKey
    {
        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// 子索引， -1代笔不存在
        /// </summary>
        public int SubIndex { get; private set; } = -1;

        /// <summary>
        /// 保存格式
        /// </summary>
        public VZSaveImageFormat Format { get; private set; }
        public CacheKey(int index, VZSaveImageFormat format)
        {
            this.Index = index;
            this.Format = format;
        }

        public CacheKey(int index, int subIndex, VZSaveImageFormat format)
            : this(index, format)
        {
            this.SubIndex = subIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            // Comparing the text compares all three fields. A SubIndex below zero is left out of
            // the text, so new CacheKey(3, -5, f) equals new CacheKey(3, f).
            return this.ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            // Hashing the same string keeps GetHashCode consistent with Equals.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            // Only a non-negative SubIndex is written into the text. The default of -1 means there
            // is none.
            if (this.SubIndex >= 0)
            {
                return $"Index_{this.Index}SubIndex_{this.SubIndex}_VZSaveImageFormat_{this.Format}";
            }
            return $"Index_{this.Index}_VZSaveImageFormat_{this.Format}";
        }
    }
}
